/*
 * Carries OnUpdateDetails for validation errors, post-log-in messages and forced updates.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnUpdateRequiredEvent : ThreadAwareEvent<OnUpdateDetails>
    {
    }
}
