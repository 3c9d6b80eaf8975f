/*
 * Extends IObserver with four user requests: log off, exit the application, view status and view
 * settings.
 */
namespace GARRADEX.NeoCrossCutter.Observers
{
    public interface INotificationObserver : IObserver
    {
        void UserWantsToLogOff();
        void UserWantsToExitTheApplication();
        void UserWantsToViewStatus();
        void UserWantsToViewSettings();
    }
}
