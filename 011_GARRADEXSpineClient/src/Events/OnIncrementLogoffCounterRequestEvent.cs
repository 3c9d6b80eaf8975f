/*
 * Published with null by UnlockSession each time an unlock attempt fails.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnIncrementLogoffCounterRequestEvent : ThreadAwareEvent<object>
    {
    }
}
