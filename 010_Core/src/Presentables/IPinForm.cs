using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The log-in form: the PIN, the progress of the sign-in and its messages.
    /// </summary>
    public interface IPinForm : IPresentable
    {
        void AttachPresenter(IPinObserver presenter);
        string ErrorMessage { set; }
        bool IsCertificatePresent { set; }
        void SetMessage(string message);
        void SetNormalMessage(string message);
        void SetProgress(int value, string text);
        void AddProgressStep(string step, int progress);
    }
}
