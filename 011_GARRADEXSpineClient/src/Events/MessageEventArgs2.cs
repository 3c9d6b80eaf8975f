/*
 * Payload of OnMessageRequiredEvent2, fixed at construction. MessagePresenter hands it to
 * ShowForm2 in the order title, BecauseMessage, LinkAddress, LinkMessage, EndMessage, so the
 * reason comes before the link and EndMessage after it.
 */
namespace GARRADEX.SpineClient.Events
{
    public class MessageEventArgs2
    {
        public MessageEventArgs2(string title, string becauseMessage, string linkAddress, string linkMessage, string endMessage)
        {
            this.Title = title;
            this.BecauseMessage = becauseMessage;
            this.LinkAddress = linkAddress;
            this.LinkMessage = linkMessage;
            this.EndMessage = endMessage;
        }

        public string Title { get; private set; }

        public string BecauseMessage { get; private set; }

        public string LinkAddress { get; private set; }

        public string LinkMessage { get; private set; }

        public string EndMessage { get; private set; }
    }
}
