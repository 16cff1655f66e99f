/*
 * Declares the native entry points that the export and import wrappers call. It also provides
 * StringToCharStar, which builds a zero-terminated byte copy of a managed string in native memory.
 * Objects are built in two steps: @new allocates a raw block of a caller-chosen size, then a
 * Construct function builds the object in it. delete frees both object blocks and string copies.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Declarations of native entry points. Each extern is bound to the native library
/// libExportImportNative.so, built from src/native.
/// </summary>
internal unsafe class Module
{
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ValidateName(byte* name);

    /// <summary>
    /// Returns raw native memory of the given size. The wrappers test the result for null before
    /// constructing an object in it.
    /// </summary>
    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint size);

    /// <summary>
    /// Builds the exporter inside caller-supplied memory. The wrapper keeps the returned pointer as
    /// its handle.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [SpecialName]
    [DllImport("ExportImportNative")]
    public static extern Exporter2* Exporter2Construct(Exporter2* instance, sbyte* fileName, byte* key, int keyLength);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    public static extern void delete(void* pointer);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Exporter2Export(Exporter2* instance, double* iData, double* qData, byte* markers, int length, int flags);

    [DllImport("ExportImportNative")]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern streamingExporter2* StreamingExporter2Construct(streamingExporter2* instance, sbyte* fileName, byte* key, int keyLength);

    /// <summary>
    /// WPLStreamingExporter2.Start narrows its long length with an unchecked cast, so 3,000,000,000
    /// arrives here as -1,294,967,296.
    /// </summary>
    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StreamingExporter2Start(streamingExporter2* instance, int length, bool hasMarkers);

    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    public static extern void StreamingExporter2Stop(streamingExporter2* instance);

    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StreamingExporter2WriteSamples(streamingExporter2* instance, byte* data, byte* markers, int length, bool last);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StreamingExporter2WriteBlockA(streamingExporter2* instance, byte* data, int length);

    [return: MarshalAs(UnmanagedType.U1)]
    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool StreamingExporter2WriteBlockB(streamingExporter2* instance, byte* data, int length);

    /// <summary>
    /// Unlike the exporters, construction takes no file name or key.
    /// </summary>
    [SpecialName]
    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    public static extern Importer2* Importer2Construct(Importer2* instance);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    public static extern void Importer2Close(Importer2* instance);

    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [DllImport("ExportImportNative")]
    public static extern bool Importer2GetFirstValue(Importer2* instance, int* value);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Importer2GetSecondValue(Importer2* instance, int* value);

    [DllImport("ExportImportNative")]
    [return: MarshalAs(UnmanagedType.U1)]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool Importer2GetThirdValue(Importer2* instance, int* value);

    [DllImport("ExportImportNative")]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Importer2SupportsTcaLicensing(Importer2* instance);

    /// <summary>
    /// The int result is a byte count, or -1 when the header is rejected.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    public static extern int Importer2Read(Importer2* instance, byte* buffer, int length);

    /// <summary>
    /// The streaming importer's only entry point of its own. All its other operations go through
    /// the Importer2 functions via a pointer cast.
    /// </summary>
    [DllImport("ExportImportNative")]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern streamingImporter2* StreamingImporter2Construct(streamingImporter2* instance);

    [SuppressUnmanagedCodeSecurity]
    [DllImport("ExportImportNative")]
    public static extern int NativeTransfer(void* destination, uint size, void* source);

    /// <summary>
    /// Each UTF-16 char is narrowed to one signed byte by an unchecked cast. For example, 'é'
    /// (0xE9) becomes -23 and '€' (0x20AC) becomes -84.
    /// </summary>
    public static sbyte* StringToCharStar(string s)
    {
        int len = s.Length;
        // One extra byte holds the terminator, so an empty string yields a one-byte block
        // containing only 0. A null string throws at s.Length before anything is allocated.
        sbyte* ret = (sbyte*)@new((uint)(len + 1));
        for (int i = 0; i < len; i++)
        {
            *((sbyte*)ret + i) = (sbyte)s[i];
        }
        ret[len] = 0;
        return ret;
    }
}

internal struct Exporter2
{
}

internal struct streamingExporter2
{
}

internal struct Importer2
{
}

internal struct streamingImporter2
{
}
