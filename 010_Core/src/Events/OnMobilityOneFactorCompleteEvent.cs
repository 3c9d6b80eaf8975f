using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnMobilityOneFactorCompleteEvent : ThreadAwareEvent<OnMobilityReverificationCompleteEventArgs>
    {
    }
}
