using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnTwoFactorReverificationMandatoryEvent : ThreadAwareEvent<object>
    {
    }
}
