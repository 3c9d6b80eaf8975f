namespace GARRADEX.NeoCrossCutter.Observers
{
    /// <summary>
    /// Extends IObserver to show a reverification outcome from a success flag, open the status or
    /// settings forms, cancel, lock the session or log out.
    /// </summary>
    public interface IMobilityReverificationOutcomeObserver : IObserver
    {
        void ShowReverificationOutcome(bool isSuccess);
        void ShowStatusForm();
        void ShowSettingsForm();
        void OnCancelled();
        void LockSession();
        void LogOut();
    }
}
