/*
 * Extends IObserver2 with a second-desktop check, PIN changes as SecureString, logout, session
 * lock, keyboard show by window handle and hide, countdown expiry and a visibility query.
 */
using System;
using System.Security;

namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface IVerificationObserver2 : IObserver2
    {
        void CheckOnSecondDesktop();
        void PinChanged(SecureString pin);
        void Logout();
        void LockSession();
        void ShowKeyboard(IntPtr hWnd);
        void HideKeyboard();
        void VerificationCountdownExpired();
        bool IsVisible();
    }
}
