namespace GARRADEX.NeoCrossCutter.Observers
{
    /// <summary>
    /// Extends IObserver with logout, session locking, and keyboard show and hide, where
    /// ShowKeyboard takes a window handle.
    /// </summary>
    public interface IVerificationObserver : IObserver
    {
        void Logout();
        void LockSession();
        void ShowKeyboard(System.IntPtr hWnd);
        void HideKeyboard();
    }
}
