using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Agilent.SignalStudio.ExportImport
{
    public unsafe partial class WPLStreamingExporter2
    {
        private streamingExporter2* exporter;

        /// <summary>
        /// Throws ArgumentException when the name is empty or too long for the native name field.
        /// </summary>
        public WPLStreamingExporter2(string fileName, byte[] key)
        {
            sbyte* name = Module.StringToCharStar(fileName);
            streamingExporter2* memory = null;
            bool flag = false;
            try
            {
                if (!Module.ValidateName((byte*)name))
                    throw new ArgumentException("The file name is empty or too long.", "fileName");
                memory = (streamingExporter2*)Module.@new(552);
                fixed (byte* k = key)
                    exporter = memory != null ? Module.StreamingExporter2Construct(memory, name, k, key.Length) : null;
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module.delete(memory);
                Module.delete(name);
            }
        }

        /// <summary>
        /// Ends the streaming session begun by Start.
        /// </summary>
        public void Stop()
        {
            Module.StreamingExporter2Stop(exporter);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Start(long len, [MarshalAs(UnmanagedType.U1)] bool hasMarkers)
        {
            // The cast drops the high 32 bits of len, so lengths above int.MaxValue reach native
            // code wrapped.
            return Module.StreamingExporter2Start(exporter, (int)len, hasMarkers);
        }

        /// <summary>
        /// Writes length samples: 4 * length bytes of data as block A and, with markers, length bytes
        /// as block B. When last, false unless every sample that Start declared has been written.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteSamples(byte[] data, byte[] markers, int length, [MarshalAs(UnmanagedType.U1)] bool last)
        {
            fixed (byte* d = data, m = markers)
                return Module.StreamingExporter2WriteSamples(exporter, d, m, length, last);
        }

        /// <summary>
        /// Writes the next length bytes of the sample section.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteBlockA(byte[] data, int length)
        {
            fixed (byte* d = data)
                return Module.StreamingExporter2WriteBlockA(exporter, d, length);
        }

        /// <summary>
        /// Writes the next length bytes of the marker section.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteBlockB(byte[] data, int length)
        {
            fixed (byte* d = data)
                return Module.StreamingExporter2WriteBlockB(exporter, d, length);
        }

        public void __dtor()
        {
            // Suppress first so the finalizer cannot run again after this explicit call.
            GC.SuppressFinalize(this);
            Finalize();
        }

        protected void Finalize()
        {
            Module.delete(exporter);
            exporter = null;
        }
    }
}
