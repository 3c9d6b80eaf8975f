/*
 * Filters certificates by a configured key usage value, with an optional rule that rejects keys
 * stored in the signature slot of an RSA CSP container. The static constructor reads both settings
 * once. Matches first applies the signature-slot rule, then the usage rule, and the filter methods
 * keep the certificates that match. When no usage filter is configured, every certificate passes
 * unless the signature-slot rule drops it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GARRADEX.NeoCrossCutter;
using NLog;

namespace GARRADEX.ICardServiceProvider
{
    public static class FilterByUsage
    {
        private static readonly Logger Logger;
        private static string filterFlag;
        private static X509KeyUsageFlags certFilterFlag;
        /// <summary>
        /// Applies only when filterFlag is null or empty. When set, certificates whose RSA CSP key
        /// number is Signature are rejected.
        /// </summary>
        private static bool dropSignCertForFAService;

        static FilterByUsage()
        {
            Logger = LogManager.GetCurrentClassLogger();
            dropSignCertForFAService = false;

            try
            {
                // filterFlag is read before the other settings, so it keeps its text even if a
                // later step throws.
                filterFlag = ConfigReader.Instance.GetString(ConfigurationKeys.SigningKeyUsageFilter);
                dropSignCertForFAService = ConfigReader.Instance.GetBool(ConfigurationKeys.SigningForceUseEncipherKey);
                // Enum.Parse accepts comma-separated names, e.g. "DigitalSignature,
                // NonRepudiation" parses to both flags combined.
                certFilterFlag = (X509KeyUsageFlags)Enum.Parse(typeof(X509KeyUsageFlags), filterFlag);
            }
            catch (ArgumentException ex)
            {
                // On a parse failure the error is logged and certFilterFlag keeps its default
                // value of zero. filterFlag still holds the text, so Matches still takes the
                // filtering branch.
                Logger.Error<ArgumentException>(
                    string.Format(
                        "SmartCardSigning FilterCertificates Could not parse config value {0} as a X509KeyUsageFlags",
                        filterFlag), ex);
            }
        }

        public static bool Matches(X509Certificate2 certificate)
        {
            bool isCorrectUsage = false;
            if (dropSignCertForFAService && string.IsNullOrEmpty(filterFlag))
            {
                // If the private key is not an RSACryptoServiceProvider, the null-conditional
                // chain yields null, which is not Signature, so the certificate is not dropped
                // here.
                if ((certificate.PrivateKey as RSACryptoServiceProvider)?.CspKeyContainerInfo?.KeyNumber ==
                    KeyNumber.Signature)
                {
                    return false;
                }
            }

            if (string.IsNullOrEmpty(filterFlag))
            {
                isCorrectUsage = true;
            }
            else
            {
                // Filter based on usage flags
                foreach (var extension in certificate.Extensions)
                {
                    // A certificate with no key usage extension leaves isCorrectUsage false and
                    // fails whenever a filter is configured.
                    if (extension is X509KeyUsageExtension keyExtension)
                    {
                        try
                        {
                            // The flags must be exactly equal, not a superset. With the filter
                            // DigitalSignature, a certificate with
                            // DigitalSignature|KeyEncipherment fails.
                            if (keyExtension.KeyUsages.Equals(certFilterFlag))
                            {
                                isCorrectUsage = true;
                            }
                        }
                        catch (ArgumentException ex)
                        {
                            Logger.Error<ArgumentException>(
                                string.Format(
                                    "SmartCardSigning FilterCertificates Could not parse config value {0} as a X509KeyUsageFlags",
                                    filterFlag), ex);
                        }
                    }
                }
            }

            return isCorrectUsage;
        }

        public static List<X509Certificate2> FilterCollection(X509Certificate2Collection collection)
        {
            var matchingCertificates = new List<X509Certificate2>();
            foreach (var certificate in collection)
            {
                if (Matches(certificate))
                {
                    matchingCertificates.Add(certificate);
                }
            }

            return matchingCertificates;
        }

        public static List<X509Certificate2> FilterList(IEnumerable<X509Certificate2> list)
        {
            var matchingCertificates = new List<X509Certificate2>();
            foreach (var certificate in list)
            {
                if (Matches(certificate))
                {
                    matchingCertificates.Add(certificate);
                }
            }

            return matchingCertificates;
        }
    }
}
