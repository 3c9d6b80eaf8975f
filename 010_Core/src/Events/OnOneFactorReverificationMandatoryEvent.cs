using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnOneFactorReverificationMandatoryEvent : ThreadAwareEvent<object>
    {
    }
}
