using System.Security.Cryptography.X509Certificates;

namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Reads the certificate of the card in one reader.
    /// </summary>
    internal interface ISmartCardSigning
    {
        X509Certificate2 GetSmartCardCertificate();
    }
}
