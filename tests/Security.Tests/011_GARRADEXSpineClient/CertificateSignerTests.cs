/*
 * Checks the CertificateSigner rules that can run without a card: each required argument is
 * checked, and a card failure keeps the signer's own message.
 */
using System;
using System.Security;
using GARRADEX.NeoCrossCutter;
using GARRADEX.SpineClient;
using Xunit;

namespace Security.Tests.SpineClient
{
    /// <summary>
    /// Signing itself needs the card's CryptoAPI provider, which only Windows has; these are the
    /// signer's rules that run here.
    /// </summary>
    public class CertificateSignerTests
    {
        /// <summary>
        /// Each row leaves out one input: an empty reader, a null certificate or a null PIN. Each
        /// must throw ArgumentException.
        /// </summary>
        [Theory]
        [InlineData("", true, true)]
        [InlineData("Reader 0", false, true)]
        [InlineData("Reader 0", true, false)]
        public void SigningNeedsAReaderACertificateAndAPin(string reader, bool withCertificate, bool withPin)
        {
            var certificate = withCertificate ? SoftwareCard.Certificate(StandInSpine.OneRole) : null;
            var pin = withPin ? new SecureString() : null;

            Assert.Throws<ArgumentException>(() => new CertificateSigner().Sign("challenge", certificate, reader, pin));
        }

        [Fact]
        public void ACertificateWithNoCardKeyBehindItFailsWithTheSignersReasonNotAsABlockedPin()
        {
            // A software-key certificate has no key in the card's provider, so signing fails. The
            // message must carry the signer's error-code text and not the blocked-PIN message.
            var error = Assert.Throws<InvalidOperationException>(() =>
                new CertificateSigner().Sign("challenge", SoftwareCard.Certificate(StandInSpine.OneRole), "Reader 0", new SecureString()));

            Assert.NotEqual(UserInterfaceStrings.SmartCardErrorPinBlocked, error.Message);
            Assert.Contains("SCBCPKCS#7 Error Code", error.Message);
        }
    }
}
