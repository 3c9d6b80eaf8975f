/*
 * Carries a MessageEventArgs2; MessagePresenter shows it with ShowForm2.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnMessageRequiredEvent2 : ThreadAwareEvent<MessageEventArgs2>
    {
    }
}
