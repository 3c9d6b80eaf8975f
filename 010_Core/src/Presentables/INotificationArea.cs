using System.Windows.Forms;
using GARRADEX.NeoCrossCutter.Observers;

namespace Core.Presentables
{
    /// <summary>
    /// The tray icon: its connected state, its balloon (timeout in milliseconds) and its menu.
    /// </summary>
    public interface INotificationArea : IPresentable
    {
        void AttachPresenter(INotificationObserver presenter);
        bool IsLoggedIn { get; set; }
        ToolTipIcon NotificationType { get; set; }
        string NotificationTitle { get; set; }
        string NotificationMessage { get; set; }
        void ShowNotification(int timeToShow);
    }
}
