/*
 * Turns the sign-in challenge into the Base64 PKCS#7 that the session sends back. The challenge
 * text is encoded as UTF-8, hashed with SHA-256 and signed by BCSCardPKCS7Signer on the card. Any
 * return code other than success becomes an InvalidOperationException.
 */
namespace GARRADEX.SpineClient
{
    using System;
    using System.Globalization;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    using GARRADEX.NeoCrossCutter;

    using JALMENIA;

    using NLog;

    /// <summary>
    /// Signs the challenge on the card in the named reader, through the card's CryptoAPI
    /// provider, into an attached PKCS#7 that carries the challenge and the certificate.
    /// </summary>
    public class CertificateSigner : IChallengeSigner
    {
        private const string HashAlgorithm = "SHA256";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public string Sign(string challenge, X509Certificate2 certificate, string readerName, SecureString pin)
        {
            var signer = new BCSCardPKCS7Signer(readerName, certificate, pin);
            var response = signer.ComputeHashAndBase64Signature(Encoding.UTF8.GetBytes(challenge), HashAlgorithm);

            // A locked card is checked first, so the user gets the blocked-PIN text instead of the
            // library's message; this case is not logged.
            if (response.ReturnValue == SCBCPKCS7ReturnCode.SMART_CARD_LOCKED)
            {
                throw new InvalidOperationException(UserInterfaceStrings.SmartCardErrorPinBlocked);
            }

            if (response.ReturnValue != SCBCPKCS7ReturnCode.SUCCESS)
            {
                // Other failures are logged with their code, and the library's message becomes the
                // exception text.
                Logger.Warn(string.Format(CultureInfo.CurrentCulture, "CertificateSigner - signing failed: {0} {1}", response.ReturnValue, response.Message));
                throw new InvalidOperationException(response.Message);
            }

            return response.Base64PKCS7;
        }
    }
}
