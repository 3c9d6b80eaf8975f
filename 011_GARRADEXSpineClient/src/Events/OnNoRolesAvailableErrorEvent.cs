/*
 * Carries the no-roles message when a log-in finds no roles.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnNoRolesAvailableErrorEvent : ThreadAwareEvent<string>
    {
    }
}
