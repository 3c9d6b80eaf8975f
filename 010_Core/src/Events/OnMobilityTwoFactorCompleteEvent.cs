using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnMobilityTwoFactorCompleteEvent : ThreadAwareEvent<OnMobilityReverificationCompleteEventArgs>
    {
    }
}
