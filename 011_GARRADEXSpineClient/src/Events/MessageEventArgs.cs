/*
 * Payload of OnMessageRequiredEvent, fixed at construction; MessagePresenter passes title, message
 * and link unchanged to ShowForm.
 */
namespace GARRADEX.SpineClient.Events
{
    public class MessageEventArgs
    {
        public MessageEventArgs(string title, string message, string link)
        {
            this.Title = title;
            this.Message = message;
            this.Link = link;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string Link { get; private set; }
    }
}
