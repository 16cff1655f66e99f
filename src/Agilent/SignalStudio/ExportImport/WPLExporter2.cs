using System;

namespace Agilent.SignalStudio.ExportImport
{
    public unsafe partial class WPLExporter2
    {
        private Exporter2* exporter;

        /// <summary>
        /// Runs the finalizer at once and stops the collector from running it a second time.
        /// </summary>
        public void __dtor()
        {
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
