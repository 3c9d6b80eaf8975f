using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnSettingsRequestedEvent : ThreadAwareEvent<object>
    {
    }
}
