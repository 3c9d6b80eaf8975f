using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The message after authentication. The response options are {"OK"} or {"Yes", "No"}; the
    /// buttons call OnOKClicked, OnYesClicked and OnNoClicked.
    /// </summary>
    public interface IAuthMessageForm : IPresentable
    {
        void AttachPresenter(IAuthMessageObserver presenter);
        void ShowForm(string title, string message, string[] responseOptions);
    }
}
