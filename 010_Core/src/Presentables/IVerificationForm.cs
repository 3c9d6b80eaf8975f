using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The card check of a locked session on the main desktop.
    /// </summary>
    public interface IVerificationForm : IPresentable
    {
        void AttachPresenter(IVerificationObserver presenter);
        bool IsReadingCard { get; set; }
        string ErrorMessage { get; set; }
        string SessionStatus { get; set; }
    }
}
