/*
 * Published with null on each session timer tick before expiry.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnSessionTimerElapsedEvent : ThreadAwareEvent<object>
    {
    }
}
