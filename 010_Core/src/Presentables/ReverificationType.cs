/*
 * Kinds of re-verification: card with PIN, or one of three mobility checks.
 */
namespace Core.Presentables
{
    public enum ReverificationType
    {
        CertificateAndPin,
        Mobility_Idle,
        Mobility_CertificateOnly,
        Mobility_CertificateAndPin
    }
}
