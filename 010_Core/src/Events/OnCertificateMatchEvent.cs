using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnCertificateMatchEvent : ThreadAwareEvent<object>
    {
    }
}
