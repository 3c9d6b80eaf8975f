namespace ICSP
{
    /// <summary>
    /// Bits of AppletDetails.AppletMask naming the card families an applet belongs to.
    /// </summary>
    public static class SupportedAppletDetails
    {
        public const int OBERTHURSERIES8 = 1;
    }
}
