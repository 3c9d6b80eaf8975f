/*
 * Carries the session's Cn after Disconnect logs out an existing session.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnLoggedOutOfSpineEvent : ThreadAwareEvent<string>
    {
    }
}
