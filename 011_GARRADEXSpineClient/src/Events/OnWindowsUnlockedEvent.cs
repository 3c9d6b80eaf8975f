/*
 * Windows unlock notification; CurtainPresenter hides the curtain and ignores the payload.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnWindowsUnlockedEvent : ThreadAwareEvent<object>
    {
    }
}
