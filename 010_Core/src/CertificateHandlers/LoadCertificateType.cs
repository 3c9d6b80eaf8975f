namespace Core.CertificateHandlers
{
    /// <summary>
    /// How long CertificateLoader tries to read the card's certificate, in seconds: a quick read of the
    /// contact certificate, or the longer wait before signing for Spine.
    /// </summary>
    public static class LoadCertificateType
    {
        public const int Contact = 15;
        public const int Spine = 45;
    }
}
