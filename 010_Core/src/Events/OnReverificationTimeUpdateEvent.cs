using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnReverificationTimeUpdateEvent : ThreadAwareEvent<TimerUpdateEventArgs>
    {
    }
}
