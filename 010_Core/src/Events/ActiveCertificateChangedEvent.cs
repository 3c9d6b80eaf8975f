using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class ActiveCertificateChangedEvent : ThreadAwareEvent<bool>
    {
    }
}
