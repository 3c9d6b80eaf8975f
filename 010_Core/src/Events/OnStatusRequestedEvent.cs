using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnStatusRequestedEvent : ThreadAwareEvent<object>
    {
    }
}
