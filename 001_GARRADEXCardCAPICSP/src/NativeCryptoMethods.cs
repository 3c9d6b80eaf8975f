/*
 * Binds the advapi32 and crypt32 functions needed to acquire a provider context, query it and
 * release it, with enums holding only the values used. CRYPT_SILENT makes the acquisition fail
 * rather than show any UI. SetLastError lets a caller read the Win32 error after a false return.
 */
using System;
using System.Runtime.InteropServices;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// The CryptoAPI calls that open a card's provider ("\\.\reader\") and read from it.
    /// </summary>
    internal static class NativeCryptoMethods
    {
        public enum ProvType : uint
        {
            PROV_RSA_FULL = 1
        }

        [Flags]
        public enum ProviderFlags : uint
        {
            CRYPT_SILENT = 0x40
        }

        public enum ProvParam : uint
        {
            PP_USER_CERTSTORE = 42,
            PP_SMARTCARD_GUID = 45
        }

        /// <summary>
        /// CharSet.Auto binds the Unicode CryptAcquireContextW on current Windows, so the strings
        /// are marshalled as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, ProvType dwProvType, ProviderFlags dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, ProvParam dwParam, [Out] byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        /// <summary>
        /// The out IntPtr overload suits PP_USER_CERTSTORE, which returns a certificate store
        /// handle that is closed with CertCloseStore.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, ProvParam dwParam, out IntPtr pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertCloseStore(IntPtr hCertStore, uint dwFlags);
    }
}
