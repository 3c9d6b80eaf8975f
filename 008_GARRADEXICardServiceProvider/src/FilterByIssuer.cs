/*
 * Restricts certificates to those whose issuer distinguished name is in a configured list, read
 * once when the class is first used. A configured list holding only "*" is replaced by null, which
 * lets every certificate pass. All three filter methods walk their input and keep, in their
 * original order, each certificate for which Matches returns true. Each one returns a new list and
 * leaves its input unchanged.
 */
using GARRADEX.NeoCrossCutter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace GARRADEX.ICardServiceProvider
{
    public static class FilterByIssuer
    {
        /// <summary>
        /// Null means no issuer restriction. Otherwise a certificate must match one entry exactly,
        /// using ordinal case-sensitive string equality.
        /// </summary>
        private static string[] issuerList;

        static FilterByIssuer()
        {
            issuerList = ConfigReader.Instance.GetStringArray(ConfigurationKeys.SigningIssuerNameList);
            // For example, ["*"] becomes null, but ["*", "CN=X"] is kept as is, and its "*" is
            // then compared literally like any other name.
            if (issuerList.Length.Equals(1) && issuerList[0].Equals("*"))
            {
                issuerList = null;
            }
        }

        public static bool Matches(X509Certificate2 certificate)
        {
            var isCorrectIssuer = false;

            if (issuerList != null)
            {
                // Compares the whole issuer distinguished name string, so "CN=A, O=B" matches only
                // an entry with exactly that text, order and spacing.
                if (issuerList.Contains(certificate.IssuerName.Name))
                {
                    isCorrectIssuer = true;
                }
            }
            else
            {
                isCorrectIssuer = true;
            }

            return isCorrectIssuer;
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

        public static List<X509Certificate2> FilterList(List<X509Certificate2> list)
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

        /// <summary>
        /// Behaves the same as FilterCollection. It only differs in its name and return path.
        /// </summary>
        public static List<X509Certificate2> FilterList(X509Certificate2Collection list)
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
