/*
 * Published after UnlockSession matches the card's Uid; closes the verification form.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnSpineSessionUnlockedEvent : ThreadAwareEvent<object>
    {
    }
}
