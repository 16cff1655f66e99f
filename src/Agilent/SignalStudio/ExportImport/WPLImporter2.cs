using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Agilent.SignalStudio.ExportImport
{
    public unsafe partial class WPLImporter2
    {
        private Importer2* importer;
        private bool _enabled;
        private RSACryptoServiceProvider _rsa;

        /// <summary>
        /// Allocates and constructs the native importer. If allocation gives null, importer stays
        /// null and later calls pass null on.
        /// </summary>
        public WPLImporter2()
        {
            _enabled = false;
            _rsa = new RSACryptoServiceProvider();

            Importer2* importer_tmp;
            // Fixed byte size of the native object; it must match the native layout.
            Importer2* memory = (Importer2*)Module.@new(4312);
            bool flag = false;
            try
            {
                if (memory != null)
                {
                    importer_tmp = Module.Importer2Construct(memory);
                    flag = true;
                }
                else
                    importer_tmp = (Importer2*)0;
                // Set on both paths so the finally block frees memory only if the native
                // constructor threw.
                flag = true;
            }
            finally
            {
                // Reached unset only when the constructor threw, so the raw allocation is released
                // to avoid a leak.
                if (!flag)
                    Module.delete(memory);
            }
            importer = importer_tmp;
        }

        public void Close()
        {
            Module.Importer2Close(importer);
        }

        /// <summary>
        /// Takes the next length bytes of an exported file, header first. Returns the bytes taken, or -1
        /// when the header is not an exported file, and -1 from then on until Close.
        /// </summary>
        public int Read(byte[] buffer, int length)
        {
            fixed (byte* b = buffer)
                return Module.Importer2Read(importer, b, length);
        }

        /// <summary>
        /// The sample count; false until the whole header has been read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetFirstValue(out int value)
        {
            fixed (int* v = &value)
                return Module.Importer2GetFirstValue(importer, v);
        }

        /// <summary>
        /// The marker flag (1 or 0); false until the whole header has been read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetSecondValue(out int value)
        {
            fixed (int* v = &value)
                return Module.Importer2GetSecondValue(importer, v);
        }

        /// <summary>
        /// The flags; false until the whole header has been read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetThirdValue(out int value)
        {
            fixed (int* v = &value)
                return Module.Importer2GetThirdValue(importer, v);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SupportsTcaLicensing()
        {
            return Module.Importer2SupportsTcaLicensing(importer);
        }

        /// <summary>
        /// Only the public part of the key is exported; false excludes private parameters.
        /// </summary>
        public RSAParameters GetLicenseInfo()
        {
            return _rsa.ExportParameters(false);
        }

        public void __dtor()
        {
            // Suppress first so the finalizer runs only once.
            GC.SuppressFinalize(this);
            Finalize();
        }

        protected void Finalize()
        {
            Module.delete(importer);
            importer = null;
        }
    }
}
