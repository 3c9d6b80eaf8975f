/*
 * Windows lock notification; VerificationPresenter closes its form and ignores the payload.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnWindowsLockedEvent : ThreadAwareEvent<object>
    {
    }
}
