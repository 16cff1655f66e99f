/*
 * Checks both importers on exported files: how many bytes Read reports consuming, when the header
 * values become available, how flags map to SupportsTcaLicensing, and that a failed read persists
 * until Close.
 */
using System;
using Agilent.SignalStudio.ExportImport;
using Xunit;

public class ImporterTests
{
    [Fact]
    public void GetLicenseInfoGivesThePublicKeyOnly()
    {
        var importer = new WPLImporter2();
        var info = importer.GetLicenseInfo();
        Assert.NotEmpty(info.Modulus);
        Assert.Null(info.D);
        importer.__dtor();
    }

    [Fact]
    public void ImporterTakesAWholeFileAndNothingPastIt()
    {
        byte[] file = ExporterTests.ExportFile(5);
        var importer = new WPLImporter2();
        var buffer = new byte[file.Length + 10];
        file.CopyTo(buffer, 0);
        // Read stops at the end of the file, so the 10 spare bytes are not counted and a later
        // read takes nothing.
        Assert.Equal(file.Length, importer.Read(buffer, buffer.Length));
        Assert.Equal(0, importer.Read(buffer, 1));
        // The non-short-circuit & runs all three getters, so every out value is set.
        Assert.True(importer.GetFirstValue(out int count) & importer.GetSecondValue(out int markers) & importer.GetThirdValue(out int flags));
        Assert.Equal((3, 1, 5), (count, markers, flags));
        // Flags 5 gives true here, while flags 0 gives false in the streaming test.
        Assert.True(importer.SupportsTcaLicensing());
        importer.__dtor();
    }

    [Fact]
    public void StreamingImporterTakesTheHeaderInPieces()
    {
        byte[] file = ExporterTests.ExportFile(0);
        var importer = new WPLStreamingImporter2();
        // Ten bytes fall short of the 16-byte header, so the getters report false until the rest
        // arrives.
        Assert.Equal(10, importer.Read(file, 10));
        Assert.False(importer.GetFirstValue(out _));
        Assert.Equal(file.Length - 10, importer.Read(file[10..], file.Length - 10));
        Assert.True(importer.GetFirstValue(out int count) & importer.GetSecondValue(out int markers) & importer.GetThirdValue(out int flags));
        Assert.Equal((3, 1, 0), (count, markers, flags));
        Assert.False(importer.SupportsTcaLicensing());
        importer.__dtor();
    }

    [Fact]
    public void WrongMagicFailsUntilClose()
    {
        byte[] file = ExporterTests.ExportFile(0);
        var importer = new WPLImporter2();
        byte[] bad = (byte[])file.Clone();
        bad[0] = (byte)'X';
        Assert.Equal(-1, importer.Read(bad, bad.Length));
        // After a bad magic, the importer keeps returning -1, even for a valid file, until Close
        // resets it.
        Assert.Equal(-1, importer.Read(file, file.Length));
        importer.Close();
        Assert.Equal(file.Length, importer.Read(file, file.Length));
        Assert.True(importer.GetFirstValue(out int count));
        Assert.Equal(3, count);
        importer.__dtor();
    }
}
