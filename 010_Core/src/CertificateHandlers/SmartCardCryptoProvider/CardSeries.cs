namespace Core.CertificateHandlers.SmartCardCryptoProvider
{
    /// <summary>
    /// Card series as SmartCardDetails.cardSeries holds them. N3 is the series whose middleware
    /// cache ClearMiddlewareCache clears (the Series 8 cards).
    /// </summary>
    public static class CardSeries
    {
        public const int N3 = 8;
    }
}
