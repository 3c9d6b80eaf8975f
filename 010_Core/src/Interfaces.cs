/*
 * Declares contracts for input idle timing, Windows session locking and change listening,
 * on-screen keyboard control, and named views with visibility. IPresentable and IPresentable2
 * declare identical members.
 */
namespace Core
{
    public interface IInputTiming
    {
        /// <summary>
        /// Seconds since the last user input, which MobilityPersistenceOrganiser subtracts from its
        /// idle limit.
        /// </summary>
        int GetLastUserInputTimeInSeconds();
        void ResetWindowsIdleTimer();
    }

    public interface IWindowsSession
    {
        void LockWorkstation();
        bool IsLocked();
        void ListenForSessionChanges();
        void UnListenForSessionChanges();
    }

    public interface IKeyboardProvider
    {
        void ShowKeyboard();
        void HideKeyboard();
        bool IsTabletPC();
    }

     public interface IPresentable
    {
        string ViewName { get; }
        bool IsVisible { get; set; }
    }

        public interface IPresentable2
        {
        string ViewName { get; }
        bool IsVisible { get; set; }
    }    
}
