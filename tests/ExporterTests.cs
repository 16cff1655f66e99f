/*
 * Checks the exporters against the file they produce: a 16-byte header of magic and three ints,
 * then I/Q samples and marker bytes XORed with the repeating key. One test pins exact values.
 * Another shows that streaming in pieces rebuilds the single-call export byte for byte. The third
 * covers calls that must be refused.
 */
using System;
using System.IO;
using Agilent.SignalStudio.ExportImport;
using Xunit;

public class ExporterTests
{
    static readonly byte[] Key = { 0x5A, 0x13, 0xC7 };
    static readonly double[] I = { 0.5, -2.0, 1.0 };
    static readonly double[] Q = { -0.25, 0.0, 3.0 };
    static readonly byte[] Markers = { 1, 0, 3 };

    // An exported file with the bytes after the header XORed back.
    internal static byte[] ExportFile(int flags)
    {
        string path = Path.GetTempFileName();
        var exporter = new WPLExporter2(path, Key);
        Assert.True(exporter.Export(I, Q, Markers, 3, flags));
        exporter.__dtor();
        byte[] file = File.ReadAllBytes(path);
        File.Delete(path);
        return file;
    }

    /// <summary>
    /// Header bytes stay as written. Each byte k from 16 on is XORed with Key[(k - 16) % 3], so
    /// bytes 16, 19 and 22 all use Key[0].
    /// </summary>
    static byte[] Decode(byte[] file)
    {
        var plain = (byte[])file.Clone();
        for (int k = 16; k < plain.Length; k++)
            plain[k] ^= Key[(k - 16) % Key.Length];
        return plain;
    }

    [Fact]
    public void ExportWritesHeaderClampedSamplesAndMarkers()
    {
        var plain = Decode(ExportFile(5));
        // 16 header bytes, plus three samples of four bytes each, plus one marker byte per sample,
        // give 31.
        Assert.Equal(16 + 3 * 4 + 3, plain.Length);
        Assert.Equal("WPL2"u8.ToArray(), plain[..4]);
        Assert.Equal(new[] { 3, 1, 5 }, new[] { BitConverter.ToInt32(plain, 4), BitConverter.ToInt32(plain, 8), BitConverter.ToInt32(plain, 12) });
        var samples = new short[6];
        for (int n = 0; n < 6; n++)
            samples[n] = BitConverter.ToInt16(plain, 16 + 2 * n);
        Assert.Equal(new short[] { 16384, -8192, -32767, 0, 32767, 32767 }, samples);
        Assert.Equal(Markers, plain[28..]);
    }

    [Fact]
    public void StreamingInChunksGivesTheExportedFile()
    {
        byte[] exported = ExportFile(0);
        byte[] data = Decode(exported)[16..28];
        string path = Path.GetTempFileName();
        var exporter = new WPLStreamingExporter2(path, Key);
        Assert.True(exporter.Start(3, true));
        // The markers go in before any samples, yet the final file still matches the export, so
        // the file layout does not follow call order.
        Assert.True(exporter.WriteBlockB(Markers, 2));
        Assert.True(exporter.WriteBlockA(data, 8));
        Assert.True(exporter.WriteSamples(data[8..], Markers[2..], 1, true));
        exporter.Stop();
        exporter.__dtor();
        Assert.Equal(exported, File.ReadAllBytes(path));
        File.Delete(path);
    }

    [Fact]
    public void ExportersRefuseWhatDoesNotFit()
    {
        string path = Path.GetTempFileName();
        var exporter = new WPLStreamingExporter2(path, Key);
        Assert.False(exporter.WriteBlockA(new byte[4], 4));
        Assert.True(exporter.Start(2, false));
        Assert.False(exporter.WriteBlockB(Markers, 1));
        Assert.False(exporter.WriteBlockA(new byte[12], 12));
        // One sample flagged as the last while two were declared must be refused.
        Assert.False(exporter.WriteSamples(new byte[4], null, 1, true));
        exporter.Stop();
        File.Delete(path);
        // A 257-byte key makes Export return false instead of throwing.
        Assert.False(new WPLExporter2(path, new byte[257]).Export(I, Q, null, 3, 0));
        Assert.Equal("fileName", Assert.Throws<ArgumentException>(() => new WPLExporter2("", Key)).ParamName);
        Assert.Throws<ArgumentException>(() => new WPLStreamingExporter2("", Key));
    }
}
