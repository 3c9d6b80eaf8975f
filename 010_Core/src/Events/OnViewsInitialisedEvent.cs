using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnViewsInitialisedEvent : ThreadAwareEvent<object>
    {
    }
}
