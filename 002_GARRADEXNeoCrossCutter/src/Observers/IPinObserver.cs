/*
 * Extends IObserver to receive PIN changes as a SecureString, toggles for mobility persistence and
 * training mode, cancellation, keyboard show and hide, and a terms click.
 */
using System.Security;

namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IPinObserver : IObserver
    {
        void PinChanged(SecureString pin);
        void SetMobilityPersistence(bool mobilityPersistenceEnabled);
        void SetTrainingMode(bool trainingModeEnabled);
        void OnCancelled();
        void ShowKeyboard();
        void HideKeyboard();
        void OnTermsClicked();
    }
}
