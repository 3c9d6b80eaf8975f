/*
 * Subscribed by CurtainPresenter, which shows the curtain; the payload is ignored.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnShowCurtainEvent : ThreadAwareEvent<object>
    {
    }
}
