/*
 * Published by LockSession; VerificationPresenter may then ask for the card.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnSpineSessionLockedEvent : ThreadAwareEvent<object>
    {
    }
}
