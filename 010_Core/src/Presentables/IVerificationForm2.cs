using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The re-verification form on the second desktop. It calls PinChanged on OK and
    /// VerificationCountdownExpired when its countdown runs out.
    /// </summary>
    public interface IVerificationForm2 : IPresentable2
    {
        void AttachPresenter(IVerificationObserver2 presenter);
        string SessionStatus { set; }
        string UserName { get; set; }
        string Title { set; }
        string ErrorMessage { set; }
        bool IsReadingCard { set; }
        ReverificationType ReverificationType { set; }
        void StartCountdownTimer();
        void StopCountdownTimer();
        void SetProgress(int value, string text);
        void AddProgressStep(string step, int progress);
        void HidePIN();
        void RequestPIN();
    }
}
