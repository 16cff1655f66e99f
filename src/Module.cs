using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Declarations of native entry points. Each extern is bound to unmanaged code of the same
/// assembly, so no DllImport names a library.
/// </summary>
internal unsafe class Module
{
    /// <summary>
    /// SuppressUnmanagedCodeSecurity skips the per-call stack walk for unmanaged code permission,
    /// so callers are not checked at each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ValidateName(byte* name);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint size);

    [SuppressUnmanagedCodeSecurity]
    [SpecialName]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    public static extern Exporter2* Exporter2Construct(Exporter2* instance, sbyte* fileName, byte* key, int keyLength);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void delete(void* pointer);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Exporter2Export(Exporter2* instance, double* iData, double* qData, byte* markers, int length, int flags);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern streamingExporter2* StreamingExporter2Construct(streamingExporter2* instance, sbyte* fileName, byte* key, int keyLength);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StreamingExporter2Start(streamingExporter2* instance, int length, bool hasMarkers);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void StreamingExporter2Stop(streamingExporter2* instance);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StreamingExporter2WriteSamples(streamingExporter2* instance, byte* data, byte* markers, int length, bool last);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool StreamingExporter2WriteBlockA(streamingExporter2* instance, byte* data, int length);

    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool StreamingExporter2WriteBlockB(streamingExporter2* instance, byte* data, int length);

    [SpecialName]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    public static extern Importer2* Importer2Construct(Importer2* instance);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void Importer2Close(Importer2* instance);

    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern bool Importer2GetFirstValue(Importer2* instance, int* value);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Importer2GetSecondValue(Importer2* instance, int* value);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    [SuppressUnmanagedCodeSecurity]
    public static extern bool Importer2GetThirdValue(Importer2* instance, int* value);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool Importer2SupportsTcaLicensing(Importer2* instance);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int Importer2Read(Importer2* instance, byte* buffer, int length);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SpecialName]
    [SuppressUnmanagedCodeSecurity]
    public static extern streamingImporter2* StreamingImporter2Construct(streamingImporter2* instance);

    /// <summary>
    /// Copies size bytes from source into destination.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int NativeTransfer(void* destination, uint size, void* source);

    /// <summary>
    /// Converts to a zero-terminated byte string in native memory. Each char is cut to its low
    /// byte, so only characters up to 0xFF survive intact. The caller owns the result and must free
    /// it with delete.
    /// </summary>
    public static sbyte* StringToCharStar(string s)
    {
        int len = s.Length;
        // One extra byte for the terminator; "abc" takes 4 bytes.
        sbyte* ret = (sbyte*)@new((uint)(len + 1));
        // The counter is a ushort, so the loop never ends for strings longer than 65535
        // characters.
        for (ushort i = 0; i < len; i++)
        {
            *((sbyte*)ret + i) = (sbyte)s[i];
        }
        ret[len] = 0;
        return ret;
    }
}
