using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// A message with a link; ShowForm2 puts the link text between two messages.
    /// </summary>
    public interface IMessageForm : IPresentable
    {
        void AttachPresenter(IMessageObserver presenter);
        void ShowForm(string title, string message, string link);
        void ShowForm2(string title, string message1, string link, string linkMessage, string message2);
    }
}
