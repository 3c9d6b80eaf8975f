using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnPinFormCloseRequiredEvent : ThreadAwareEvent<object>
    {
    }
}
