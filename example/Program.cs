/*
 * Writes the same four I/Q samples and markers to two temp files, once with a single Export call
 * and once through the streaming exporter in two chunks. It then reads each file back and prints
 * its sample count, marker setting, flags and TCA licensing answer. Each exporter and importer is
 * released with __dtor after use.
 */
using System;
using System.IO;
using Agilent.SignalStudio.ExportImport;

byte[] key = { 0x21, 0x42, 0x63 };
double[] iData = { 0.0, 0.5, 1.0, 0.5 };
double[] qData = { 1.0, 0.5, 0.0, -0.5 };
byte[] markers = { 1, 0, 0, 1 };
string exported = Path.Combine(Path.GetTempPath(), "example-export.wpl");
string streamed = Path.Combine(Path.GetTempPath(), "example-stream.wpl");

var exporter = new WPLExporter2(exported, key);
Console.WriteLine($"Export: {exporter.Export(iData, qData, markers, 4, 1)}");
exporter.__dtor();

// The streaming exporter takes samples as int16 I, Q pairs.
var data = new byte[16];
for (int n = 0; n < 4; n++)
{
    BitConverter.TryWriteBytes(data.AsSpan(4 * n), (short)Math.Round(iData[n] * 32767));
    BitConverter.TryWriteBytes(data.AsSpan(4 * n + 2), (short)Math.Round(qData[n] * 32767));
}
var streamer = new WPLStreamingExporter2(streamed, key);
// The && chain stops at the first false, so a failed Start skips both writes. The second write
// passes the last two samples, starting at byte 8 and marker 2, and flags them as final.
Console.WriteLine($"Stream: {streamer.Start(4, true) && streamer.WriteSamples(data, markers, 2, false) && streamer.WriteSamples(data[8..], markers[2..], 2, true)}");
streamer.Stop();
streamer.__dtor();

byte[] file = File.ReadAllBytes(exported);
var importer = new WPLImporter2();
importer.Read(file, file.Length);
importer.GetFirstValue(out int count);
importer.GetSecondValue(out int hasMarkers);
importer.GetThirdValue(out int flags);
Console.WriteLine($"{exported}: {count} samples, markers {hasMarkers}, flags {flags}, TCA licensing {importer.SupportsTcaLicensing()}");
importer.__dtor();

file = File.ReadAllBytes(streamed);
var streamingImporter = new WPLStreamingImporter2();
streamingImporter.Read(file, file.Length);
streamingImporter.GetFirstValue(out count);
streamingImporter.GetSecondValue(out hasMarkers);
streamingImporter.GetThirdValue(out flags);
Console.WriteLine($"{streamed}: {count} samples, markers {hasMarkers}, flags {flags}, TCA licensing {streamingImporter.SupportsTcaLicensing()}");
streamingImporter.__dtor();
