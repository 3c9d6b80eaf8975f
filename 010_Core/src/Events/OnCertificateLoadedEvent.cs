using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnCertificateLoadedEvent : ThreadAwareEvent<object>
    {
    }
}
