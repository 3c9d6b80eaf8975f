using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnNoCardsRemainingEvent : ThreadAwareEvent<object>
    {
    }
}
