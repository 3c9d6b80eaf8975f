namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Middleware that the Series 8 card's ATR is routed to ("PIVMINIDRIVER" / "GEMSAFE").
    /// </summary>
    public enum AtrMode
    {
        UNKNOWN,
        OBERTHUR,
        GEMALTO
    }

    /// <summary>
    /// Series 8 card applet in use ("AGILE" / "COMPATIBILITY"); UNAVAILABLE when it cannot be read.
    /// </summary>
    public enum OTEnrollmentMode
    {
        UNKNOWN,
        UNAVAILABLE,
        AGILE,
        COMPATIBILITY
    }

    /// <summary>
    /// Option passed to the middleware's OTMiddlewareDetection; UNKNOWN is refused.
    /// </summary>
    public enum OTMiddlewareDetection : uint
    {
        UNKNOWN = 0
    }
}
