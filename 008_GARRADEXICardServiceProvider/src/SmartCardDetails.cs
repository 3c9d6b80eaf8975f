/*
 * Plain mutable data holder for a card: its ATR bytes, manufacturer, type, series number and
 * description, and its features.
 */
namespace GARRADEX.ICardServiceProvider
{
    public class SmartCardDetails
    {
        public byte[] ATR;
        public string manufacturer;
        public string cardType;
        public int cardSeries;
        public string cardSeriesDescription;
        public SmartCardFeatures cardFeatures;
    }
}
