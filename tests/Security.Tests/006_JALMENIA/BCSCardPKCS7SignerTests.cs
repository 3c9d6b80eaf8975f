/*
 * Tests argument checks and hash selection in the JALMENIA card signer classes without needing a
 * card. A self-signed RSA certificate built with BouncyCastle and a fixed PIN are the inputs. The
 * tests check the ArgumentException text for a blank reader name, a missing certificate and a
 * missing PIN. They check which RSA signature algorithm SmartCardSignerFactory picks for each hash
 * name. They also check that an unsupported or null hash comes back from
 * ComputeHashAndRawSignature as an EXCEPTION response rather than a thrown exception.
 */
using System;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using JALMENIA;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests.JALMENIALib
{
    public class BCSCardPKCS7SignerTests
    {
        /// <summary>
        /// Created once and shared by every test in the class.
        /// </summary>
        private static readonly X509Certificate2 Certificate = SelfSignedCertificate();

        private static X509Certificate2 SelfSignedCertificate()
        {
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();
            var name = new X509Name("CN=Card Holder");
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.One);
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            // Valid from a day before to a day after the run, so it is current whenever the tests
            // run.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            generator.SetPublicKey(keyPair.Public);
            // The BouncyCastle certificate is DER-encoded and loaded again as the X509Certificate2
            // the signers take.
            return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keyPair.Private)).GetEncoded());
        }

        private static SecureString Pin()
        {
            var pin = new SecureString();
            foreach (char c in "1234")
            {
                pin.AppendChar(c);
            }
            return pin;
        }

        [Theory]
        [InlineData(" ", true, true, "Argument 2: Reader name is invalid")]
        [InlineData("Reader 0", false, true, "Argument 3: Certificate is invalid")]
        [InlineData("Reader 0", true, false, "Argument 4: Pin is invalid")]
        public void TheSignerRejectsAMissingArgumentWithItsText(string readerName, bool withCertificate, bool withPin, string text)
        {
            // A single space counts as an invalid reader name, and the message gives the
            // argument's position, e.g. "Argument 2".
            var ex = Assert.Throws<ArgumentException>(() => new BCSCardPKCS7Signer(readerName, withCertificate ? Certificate : null, withPin ? Pin() : null, true));

            Assert.Equal(text, ex.Message);
        }

        [Theory]
        [InlineData("SHA1", "1.2.840.113549.1.1.5")]
        [InlineData("SHA-256", "1.2.840.113549.1.1.11")]
        [InlineData("SHA384", "1.2.840.113549.1.1.12")]
        [InlineData("SHA-512", "1.2.840.113549.1.1.13")]
        public void EachHashNameChoosesItsRsaSignatureAlgorithm(string hashAlgorithm, string oid)
        {
            // Hash names are accepted with and without a hyphen.
            var factory = new SmartCardSignerFactory("Reader 0", Certificate, Pin(), hashAlgorithm);

            // AlgorithmDetails is cast to BouncyCastle's AlgorithmIdentifier; its OID is the RSA
            // signature with that hash, e.g. SHA-256 gives 1.2.840.113549.1.1.11.
            Assert.Equal(oid, ((AlgorithmIdentifier)factory.AlgorithmDetails).Algorithm.Id);
        }

        [Theory]
        [InlineData("MD5", "Unsupported Hash Algorithm provided")]
        [InlineData(null, "Hash Algorithm argument is invalid")]
        public void AnUnsupportedHashIsAnsweredWithAnExceptionResponse(string hashAlgorithm, string message)
        {
            var signer = new BCSCardPKCS7Signer("Reader 0", Certificate, Pin());

            // Failure is reported in the response, not thrown, and PKCS7 stays null.
            SCBCPKCS7Response response = signer.ComputeHashAndRawSignature(new byte[] { 1, 2, 3 }, hashAlgorithm);

            Assert.Equal(SCBCPKCS7ReturnCode.EXCEPTION, response.ReturnValue);
            Assert.Equal(message, response.Message);
            Assert.Null(response.PKCS7);
        }
    }
}
