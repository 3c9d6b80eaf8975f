namespace Core
{
    public interface IDesktopSwitching
    {
        void VerifyOnMainDesktop();
        void VerifyOnSecondDesktop();
        void HandleWindowsLocking();
        void HandleWindowsUnlocked();
    }
}
