using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// Tells the user how a mobility re-verification ended. ShowOutcome sets the text for success
    /// or failure and shows the form; its buttons call the observer's ShowStatusForm,
    /// ShowSettingsForm, LockSession, LogOut and OnCancelled.
    /// </summary>
    public interface IMobilityReverificationOutcomeForm : IPresentable
    {
        void AttachPresenter(IMobilityReverificationOutcomeObserver presenter);
        void ShowOutcome(bool isSuccess);
    }
}
