/*
 * Checks that SmartCardATRLookup maps a card's full answer-to-reset bytes to a manufacturer name
 * and card series. An ATR the lookup does not list comes back as manufacturer "Unknown" with
 * series -1, not as null or an exception.
 */
using GARRADEX.CardCAPICSP;
using Xunit;

namespace Security.Tests.CardCAPICSP
{
    public class SmartCardATRLookupTests
    {
        [Theory]
        [InlineData(new byte[] { 0x3b, 0x7D, 0x94, 0x00, 0x00, 0x80, 0x31, 0x80, 0x65, 0xB0, 0x83, 0x01, 0x01, 0x90, 0x83, 0x00, 0x90, 0x00 }, "Gemalto", 4)]
        [InlineData(new byte[] { 0x3B, 0xF9, 0x18, 0x00, 0x00, 0x81, 0x31, 0xFE, 0x45, 0x4A, 0x43, 0x4F, 0x50, 0x34, 0x31, 0x56, 0x32, 0x32, 0xAF }, "Oberthur", 8)]
        [InlineData(new byte[] { 0x3B, 0x02, 0x53, 0x54 }, "Unknown", -1)]
        public void FindsTheCardByItsWholeATR(byte[] atr, string manufacturer, int series)
        {
            var details = SmartCardATRLookup.FindSmartCardDetails(atr);

            Assert.Equal(manufacturer, details.manufacturer);
            Assert.Equal(series, details.cardSeries);
        }
    }
}
