using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Agilent.SignalStudio.ExportImport
{
    public unsafe partial class WPLStreamingExporter2
    {
        private streamingExporter2* exporter;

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

        public void __dtor()
        {
            // Suppress first so the finalizer cannot run again after this explicit call.
            GC.SuppressFinalize(this);
            Finalize();
        }

        protected void Finalize()
        {
            Module.delete((void*)exporter);
            exporter = null;
        }
    }
}
