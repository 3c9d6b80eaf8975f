using System.Security.Cryptography.X509Certificates;

namespace Core.Extensions
{
    public static class CertificateExtensions
    {
        /// <summary>
        /// The common name (CN) of the certificate's subject, or an empty string when it has none.
        /// </summary>
        public static string ReadSubjectCN(this X509Certificate2 certificate)
        {
            return certificate.GetNameInfo(X509NameType.SimpleName, false) ?? string.Empty;
        }
    }
}
