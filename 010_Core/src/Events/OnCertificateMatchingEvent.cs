using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnCertificateMatchingEvent : ThreadAwareEvent<object>
    {
    }
}
