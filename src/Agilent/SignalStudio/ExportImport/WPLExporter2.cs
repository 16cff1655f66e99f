/*
 * Wraps one native file exporter. The constructor turns the managed name into a native byte string
 * and checks it, then allocates a 520-byte native block and builds the exporter in it from the
 * name and key. Export pins the sample and marker arrays for the duration of one native call.
 * __dtor releases the native object, after which the instance must not be used.
 */
using System;
using System.Runtime.InteropServices;

namespace Agilent.SignalStudio.ExportImport
{
    public unsafe partial class WPLExporter2
    {
        /// <summary>
        /// Native exporter built by the constructor. It is null when the native allocation returned
        /// null, and again after Finalize.
        /// </summary>
        private Exporter2* exporter;

        /// <summary>
        /// Throws ArgumentException when the name is empty or too long for the native name field.
        /// </summary>
        public WPLExporter2(string fileName, byte[] key)
        {
            // This native copy is needed only while the exporter is constructed, so the finally
            // block frees it on every path, including when the name check throws.
            sbyte* name = Module.StringToCharStar(fileName);
            Exporter2* memory = null;
            bool flag = false;
            try
            {
                // Checked before any exporter memory is allocated, so a rejected name leaves
                // nothing to free except the name copy.
                if (!Module.ValidateName((byte*)name))
                    throw new ArgumentException("The file name is empty or too long.", "fileName");
                // When the allocation returns null, the ternary below leaves exporter null instead
                // of calling the constructor.
                memory = (Exporter2*)Module.@new(520);
                fixed (byte* k = key)
                    exporter = memory != null ? Module.Exporter2Construct(memory, name, k, key.Length) : null;
                flag = true;
            }
            finally
            {
                // flag stays false only when something threw after the allocation, so a half-built
                // block is freed here rather than leaked.
                if (!flag)
                    Module.delete(memory);
                Module.delete(name);
            }
        }

        /// <summary>
        /// Writes the whole file; markers null writes no marker section.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool Export(double[] iData, double[] qData, byte[] markers, int length, int flags)
        {
            // Pinning a null array yields a null pointer, which is how a null markers argument
            // reaches the native writer.
            fixed (double* i = iData, q = qData)
            fixed (byte* m = markers)
                return Module.Exporter2Export(exporter, i, q, m, length, flags);
        }

        public void __dtor()
        {
            // Finalization is suppressed before the native object is deleted.
            GC.SuppressFinalize(this);
            Finalize();
        }

        protected void Finalize()
        {
            Module.delete(exporter);
            // Clearing the pointer means a later call passes null rather than freed memory.
            exporter = null;
        }
    }
}
