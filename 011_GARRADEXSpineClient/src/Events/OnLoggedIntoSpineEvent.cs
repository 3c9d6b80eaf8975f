/*
 * Published with null by LogIn; VerificationPresenter then sets its session status.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnLoggedIntoSpineEvent : ThreadAwareEvent<object>
    {
    }
}
