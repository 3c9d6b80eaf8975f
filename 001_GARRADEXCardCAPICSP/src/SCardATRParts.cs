namespace GARRADEX.CardCAPICSP
{
    /// <summary>
    /// Decoded historical bytes of an ATR.
    /// </summary>
    public struct HSDECHISTBYTES
    {
    }

    /// <summary>
    /// Which parts of an ATR are present.
    /// </summary>
    public struct SCardAtrMask
    {
    }

    /// <summary>
    /// One interface byte value (TAi, TBi, TCi, TDi) of an ATR.
    /// </summary>
    public struct HSINTFVAL
    {
    }
}
