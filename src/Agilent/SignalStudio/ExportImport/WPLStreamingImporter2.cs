/*
 * Wraps a native streaming importer that is driven through the plain importer's entry points. The
 * constructor allocates a 4320-byte native block and constructs the streaming object in it. Every
 * later call casts the pointer to Importer2*, so reading and the header getters behave as they do
 * in WPLImporter2. GetLicenseInfo does not touch the native object at all.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Agilent.SignalStudio.ExportImport
{
    public unsafe partial class WPLStreamingImporter2
    {
        /// <summary>
        /// Null when the native allocation returned null, and again after Finalize.
        /// </summary>
        private streamingImporter2* importer;
        private bool _enabled;
        /// <summary>
        /// Created in the constructor. Only its public key parameters are ever read.
        /// </summary>
        private RSACryptoServiceProvider _rsa;

        public WPLStreamingImporter2()
        {
            _enabled = false;
            _rsa = new RSACryptoServiceProvider();

            streamingImporter2* importer_tmp;
            // A null block leaves importer null, and no native constructor runs.
            streamingImporter2* memory = (streamingImporter2*)Module.@new(4320);
            bool flag = false;
            try
            {
                // flag becomes true on both branches. The finally block therefore frees memory
                // only when StreamingImporter2Construct threw.
                if (memory != null)
                {
                    importer_tmp = Module.StreamingImporter2Construct(memory);
                    flag = true;
                }
                else
                    importer_tmp = (streamingImporter2*)0;
                flag = true;
            }
            finally
            {
                if (!flag)
                    Module.delete(memory);
            }
            importer = importer_tmp;
        }

        public void Close()
        {
            // The streaming object is passed where an Importer2 is expected. Close, Read and the
            // getters below all depend on that cast.
            Module.Importer2Close((Importer2*)importer);
        }

        /// <summary>
        /// Same native call as WPLImporter2.Read: it returns the count of bytes taken, or -1 once
        /// the header is rejected.
        /// </summary>
        public int Read(byte[] buffer, int length)
        {
            fixed (byte* b = buffer)
                return Module.Importer2Read((Importer2*)importer, b, length);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetFirstValue(out int value)
        {
            // The out variable is pinned so the native getter can write the sample count into it.
            // The getter returns false until the whole header has been read.
            fixed (int* v = &value)
                return Module.Importer2GetFirstValue((Importer2*)importer, v);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetSecondValue(out int value)
        {
            // Writes the marker flag. Like the sample count, it is available only after the
            // header.
            fixed (int* v = &value)
                return Module.Importer2GetSecondValue((Importer2*)importer, v);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetThirdValue(out int value)
        {
            // Writes the header flags into value. It returns false until the whole header has been
            // read.
            fixed (int* v = &value)
                return Module.Importer2GetThirdValue((Importer2*)importer, v);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SupportsTcaLicensing()
        {
            return Module.Importer2SupportsTcaLicensing((Importer2*)importer);
        }

        public RSAParameters GetLicenseInfo()
        {
            // Passing false exports only the public modulus and exponent, never the private key.
            return _rsa.ExportParameters(false);
        }

        public void __dtor()
        {
            GC.SuppressFinalize(this);
            // Finalization is suppressed before the native object is deleted.
            Finalize();
        }

        protected void Finalize()
        {
            Module.delete(importer);
            // The pointer is cleared after deletion.
            importer = null;
        }
    }
}
