namespace GARRADEX.SpineClient
{
    using System.Security;
    using System.Security.Cryptography.X509Certificates;

    public interface IChallengeSigner
    {
        /// <summary>
        /// Signs the challenge with the card's key behind the certificate and returns the
        /// signed data as Base64 PKCS#7, the form that ValidateRequest wraps.
        /// </summary>
        string Sign(string challenge, X509Certificate2 certificate, string readerName, SecureString pin);
    }
}
