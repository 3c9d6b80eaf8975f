using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class CertificateMismatchEvent : ThreadAwareEvent<object>
    {
    }
}
