using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using NLog;
using TaltaRen;

namespace IxvaLia
{
    /// <summary>
    /// The CryptoAPI calls (advapi32.dll, crypt32.dll) used to sign a hash with a key held by a
    /// cryptographic service provider, such as a smart card's. All set the last Win32 error.
    /// </summary>
    public static class CryptoAPI
    {
        // Holds the CRYPT_KEY_PROV_INFO that GetKeyProvInfoFromX509Certificate2 last returned on this
        // thread: its string pointers point into this block, which is freed on the next call.
        [ThreadStatic]
        private static IntPtr _keyProvInfoBuffer;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, CRYPT_PROVIDER_TYPES dwProvType, CRYPT_CTX_FLAGS dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptSetProvParam(IntPtr hProv, CRYPT_PARAM dwParam, byte[] pbData, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetHashParam(IntPtr hHash, CRYPT_HASH_PARAMETER dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptSetHashParam(IntPtr hHash, CRYPT_HASH_PARAMETER dwParam, byte[] pbData, uint dwFlags);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptSignHash(IntPtr hHash, uint dwKeySpec, string sDescription, uint dwFlags, byte[] pbSignature, ref uint pdwSigLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern bool CertGetCertificateContextProperty(IntPtr pCertContext, uint dwPropId, IntPtr pvData, ref uint pcbData);

        /// <summary>
        /// Reads the certificate's key provider info (container name, provider, key spec). The
        /// pointers in keyProvInfo stay valid until the next call on the same thread.
        /// </summary>
        public static CommonReturnCode GetKeyProvInfoFromX509Certificate2(X509Certificate2 certificate, out CRYPT_KEY_PROV_INFO keyProvInfo)
        {
            keyProvInfo = default(CRYPT_KEY_PROV_INFO);
            uint size = 0;

            try
            {
                if (certificate == null || certificate.Handle == IntPtr.Zero)
                {
                    return CommonReturnCode.INVALID_ARG;
                }

                if (_keyProvInfoBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_keyProvInfoBuffer);
                    _keyProvInfoBuffer = IntPtr.Zero;
                }

                if (!CertGetCertificateContextProperty(certificate.Handle, (uint)CRYPT_CERT_PROPERTY.CERT_KEY_PROV_INFO_PROP_ID, IntPtr.Zero, ref size))
                {
                    LogManager.GetCurrentClassLogger()?.Error("CertGetCertificateContextProperty failed. Error Code " + Utilities.GetLastErrorMessage(Utilities.GetLastError()));
                    return CommonReturnCode.NOT_FOUND;
                }

                _keyProvInfoBuffer = Marshal.AllocHGlobal((int)size);
                if (!CertGetCertificateContextProperty(certificate.Handle, (uint)CRYPT_CERT_PROPERTY.CERT_KEY_PROV_INFO_PROP_ID, _keyProvInfoBuffer, ref size))
                {
                    LogManager.GetCurrentClassLogger()?.Error("CertGetCertificateContextProperty failed. Error Code " + Utilities.GetLastErrorMessage(Utilities.GetLastError()));
                    return CommonReturnCode.FUNCTION_FAILED;
                }

                keyProvInfo = (CRYPT_KEY_PROV_INFO)Marshal.PtrToStructure(_keyProvInfoBuffer, typeof(CRYPT_KEY_PROV_INFO));
                return CommonReturnCode.SUCCESS;
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger()?.Error("Exception occurred - " + ex.Message + ".");
                return CommonReturnCode.EXCEPTION;
            }
        }
    }
}
