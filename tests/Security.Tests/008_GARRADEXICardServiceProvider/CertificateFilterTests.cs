/*
 * Tests the issuer and key-usage certificate filters against certificates built on the fly with
 * BouncyCastle. The static constructor first gives ConfigReader two settings as command-line
 * arguments, because the filters read their settings only once. The first setting is an issuer
 * list naming Test Issuer A and Test Issuer B; the second is a key-usage filter of
 * DigitalSignature. MakeCertificate self-signs each certificate with one shared RSA key pair, and
 * that certificate then goes through FilterByIssuer or FilterByUsage. One test instead runs the
 * issuer filter in a separate AppDomain, where these arguments were never set.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using GARRADEX.ICardServiceProvider;
using GARRADEX.NeoCrossCutter;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Security.Tests.SpineClient;
using Xunit;

namespace Security.Tests.ICardServiceProvider
{
    /// <summary>
    /// The filters read their settings once; these set them (as command-line settings) first.
    /// </summary>
    [Collection("ConfigReader")]
    public class CertificateFilterTests
    {
        /// <summary>
        /// Generated once in the static constructor; its public half goes into every test
        /// certificate and its private half signs each one.
        /// </summary>
        private static readonly AsymmetricCipherKeyPair KeyPair;

        static CertificateFilterTests()
        {
            // Must run before any filter reads its settings. The theories expect "CN=Test Issuer
            // B" to count as on this list and "CN=Test Issuer C" not to.
            ConfigReader.Instance.SetCommandLineArguments(new[]
            {
                "SigningIssuerNameList=CN=Test Issuer A;CN=Test Issuer B",
                "SigningKeyUsageFilter=DigitalSignature"
            });
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            KeyPair = generator.GenerateKeyPair();
        }

        private static X509Certificate2 MakeCertificate(string issuer, int keyUsage)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(new X509Name(issuer));
            generator.SetSubjectDN(new X509Name("CN=Card Holder"));
            // The validity runs from a day before now to a day after, so each certificate is
            // current whenever the filters look at it.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(KeyPair.Public);
            // A keyUsage of zero adds no extension at all; this is how the zero case tests a
            // certificate without key usage.
            if (keyUsage != 0)
            {
                // The extension is marked critical.
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(keyUsage));
            }

            // The certificate is signed SHA-256 with RSA by the key it carries. Its DER encoding
            // becomes the X509Certificate2 that the filters take.
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", KeyPair.Private)).GetEncoded());
        }

        [Theory]
        [InlineData("CN=Test Issuer B", true)]
        [InlineData("CN=Test Issuer C", false)]
        public void IssuerMustBeOnTheListExactly(string issuer, bool kept)
        {
            // DigitalSignature matches the usage setting, so only the issuer decides the outcome
            // here.
            var certificate = MakeCertificate(issuer, KeyUsage.DigitalSignature);

            // Checks membership in the filtered list, not its count, so the result shows whether
            // this certificate was kept.
            Assert.Equal(kept, FilterByIssuer.FilterList(new List<X509Certificate2> { certificate }).Contains(certificate));
        }

        [Fact]
        public void WithTheShippedSettingsTheCardsCertificatePasses()
        {
            // The filter reads its list once a process, and this class narrows it through an
            // argument: the shipped settings are read in a domain of their own.
            var domain = AppDomain.CreateDomain("shipped settings", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // IssuerFilter derives from MarshalByRefObject, so this returns a proxy. Its calls
                // run in the new domain, where ConfigReader has not been given this class's
                // arguments.
                var filter = (IssuerFilter)domain.CreateInstanceAndUnwrap(typeof(IssuerFilter).Assembly.FullName, typeof(IssuerFilter).FullName);
                // Only the raw bytes cross the domain boundary; the certificate object is rebuilt
                // inside the other domain.
                Assert.True(filter.Matches(SoftwareCard.Certificate(StandInSpine.OneRole).RawData));
            }
            finally
            {
                // Unloading in finally removes the domain even when the assertion fails.
                AppDomain.Unload(domain);
            }
        }

        [Theory]
        [InlineData(KeyUsage.DigitalSignature, true)]
        [InlineData(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment, false)]
        [InlineData(0, false)]
        public void KeyUsageMustEqualTheFilter(int keyUsage, bool kept)
        {
            // Issuer A is on the list, so only key usage decides. DigitalSignature alone is kept;
            // adding KeyEncipherment drops it, because the usage must equal the filter, not merely
            // include it; zero, with no extension, is dropped.
            var certificate = MakeCertificate("CN=Test Issuer A", keyUsage);

            Assert.Equal(kept, FilterByUsage.FilterList(new[] { certificate }).Contains(certificate));
        }

        /// <summary>
        /// Created inside the separate domain; Matches turns the bytes back into a certificate
        /// there and calls the filter in that domain.
        /// </summary>
        public sealed class IssuerFilter : MarshalByRefObject
        {
            public bool Matches(byte[] certificate) => FilterByIssuer.Matches(new X509Certificate2(certificate));
        }
    }
}
