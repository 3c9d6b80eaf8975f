/*
 * Carries a MessageEventArgs; MessagePresenter shows it with the form's ShowForm.
 */
namespace GARRADEX.SpineClient.Events
{
    using GARRADEX.NeoCrossCutter;

    public class OnMessageRequiredEvent : ThreadAwareEvent<MessageEventArgs>
    {
    }
}
