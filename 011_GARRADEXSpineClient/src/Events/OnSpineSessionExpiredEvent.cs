/*
 * Published, with the timer stopped, once the validated expiry time has passed.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnSpineSessionExpiredEvent : ThreadAwareEvent<object>
    {
    }
}
