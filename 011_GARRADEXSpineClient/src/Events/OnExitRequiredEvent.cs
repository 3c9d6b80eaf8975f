/*
 * Empty subclass of ThreadAwareEvent with an object payload.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnExitRequiredEvent : ThreadAwareEvent<object>
    {
    }
}
