/*
 * Shows tray-bubble notifications for login, logout, missing-role and general notification events
 * that arrive through the event aggregator. It also forwards the user's menu choices (exit,
 * status, settings, log off) to the application controller, the aggregator or the Spine
 * connection. Every bubble goes through PresentNotification, which sets the view's type, title and
 * message and then shows it with a configured timeout. The view's login flag is set false by Start
 * and Logout and true by Login. Start must attach the presenter to the view before the view can
 * call back into it.
 */
using System;
using System.Windows.Forms;
using Core.Certificates;
using Core.Extensions;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using NLog;

namespace Core.Presenters
{
  public class NotificationPresenter : INotificationObserver
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly ApplicationController _applicationController;
    private readonly CertificatesContext _certificateContext;
    private readonly IEventAggregator _eventAggregator;
    private readonly System.Threading.Thread _mainUIThread;
    private readonly ISpineConnection _spineConnection;
    private readonly IMode _mode;
    private readonly INotificationArea _view;

    public NotificationPresenter(INotificationArea notificationArea,
      IEventAggregator eventAggregator,
      ISpineConnection spineConnection,
      CertificatesContext certificateContext,
      ApplicationController applicationController,
      System.Threading.Thread mainUIThread,
      IMode mode)
    {
      _view = notificationArea;
      _eventAggregator = eventAggregator;
      _spineConnection = spineConnection;
      _certificateContext = certificateContext;
      _applicationController = applicationController;
      _mainUIThread = mainUIThread;
      _mode = mode;

      // The subscriptions are made in the constructor, so handlers exist as soon as the presenter
      // is built. Only the logout handler goes through RunOnThread with the main UI thread, and
      // its payload is the user name passed on to Logout. The other three handlers are called
      // directly from their subscriptions.
      _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>()
        .Subscribe(x => this.RunOnThread(_mainUIThread, Logout, x));

      _eventAggregator.GetEvent<OnLoggedIntoSpineEvent>()
        .Subscribe(x => Login());

      _eventAggregator.GetEvent<OnNoRolesAvailableErrorEvent>()
        .Subscribe(x => ShowNoRolesAvailable(x));

      _eventAggregator.GetEvent<OnNotificationEvent>()
        .Subscribe(x => ShowNotification(x));
    }

    public void Start()
    {
      _view.AttachPresenter(this);
      _view.IsLoggedIn = false;
    }

    public void UserWantsToExitTheApplication()
    {
      Logger.Debug("NotificationPresenter.cs - UserWantsToExitTheApplication starts.");
      _applicationController.ApplicationExit();
      Logger.Debug("NotificationPresenter.cs - UserWantsToExitTheApplication ends.  Should never get here.");
    }

    public void UserWantsToViewStatus()
    {
      // Status and settings requests are published with a null payload, so subscribers receive
      // only the event itself.
      _eventAggregator.GetEvent<Events.OnStatusRequestedEvent>().Publish(null);
    }

    public void UserWantsToViewSettings()
    {
      _eventAggregator.GetEvent<Events.OnSettingsRequestedEvent>().Publish(null);
    }

    public void UserWantsToLogOff()
    {
      // Logging off only disconnects. The view's login flag is changed by Logout alone, when the
      // logged-out event arrives.
      _spineConnection.Disconnect(true);
    }

    private void Login()
    {
      _view.IsLoggedIn = true;
      ShowLoginNotification();
    }

    private void Logout(string userName)
    {
      _view.IsLoggedIn = false;

      // When the event carries no user name, no bubble is shown, but the login flag is still
      // cleared.
      if (!string.IsNullOrEmpty(userName))
      {
        // For user Jo the message is "Jo " followed by the LoggedOutLowerCase text.
        var message = string.Format("{0} {1}", userName, UserInterfaceStrings.LoggedOutLowerCase);

        PresentNotification(ToolTipIcon.Info, UserInterfaceStrings.AppTitle, message);
      }
    }

    private void ShowLoginNotification()
    {
      // The validation response is required. Login calls this after the logged-in event, so an
      // unset response throws out of that event handler.
      if (_spineConnection.ValidationResponse == null)
      {
        throw new InvalidOperationException("Validation Response has not been instantiated");
      }

      var name = _spineConnection.ValidationResponse.Cn;
      var type = ToolTipIcon.Info;
      string message;
      var mode = GetUserInterfaceMode();
      
      // With a current role the bubble is Info and lists position and organisation on indented
      // lines. Without one it is a Warning carrying the no-role text. An empty Cn is replaced by
      // "You are" in both branches. For example, name Jo, position P and organisation O give "Jo
      // <logged in> as", "   P", "   O" and then the mode lines, joined by CRLF.
      if (_spineConnection.CurrentUserRole != null)
      {
        type = ToolTipIcon.Info;
        var position = _spineConnection.CurrentUserRole.Position;
        var organisation = _spineConnection.CurrentUserRole.Organisation;
        var you = !string.IsNullOrEmpty(name) ? name : "You are";

        message = string.Format("{0} {1} as\r\n   {2}\r\n   {3}\r\n{4}", you, UserInterfaceStrings.LoggedInLowerCase,
          position, organisation, mode);
      }
      else
      {
        type = ToolTipIcon.Warning;
        var you = !string.IsNullOrEmpty(name) ? name : "You are";
        message = string.Format("{0} {1}\r\n   {2}\r\n{3}", you, UserInterfaceStrings.LoggedInLowerCase,
           UserInterfaceStrings.LoggedInNoRole, mode);
      }

      PresentNotification(type, UserInterfaceStrings.AppTitle, message);
    }

    private string GetUserInterfaceMode()
    {
      // Mobility persistence takes precedence when both flags are set. Each persistent mode yields
      // two lines joined by CRLF, and normal mode yields a single line.
      if (_mode.IsMobilityPersistenceEnabled)
      {
        return UserInterfaceStrings.LoginNotificationMobilityOne + "\r\n" + UserInterfaceStrings.LoginNotificationMobilityTwo;
      }

      return _mode.IsSessionPersistenceEnabled
        ? UserInterfaceStrings.LoginNotificationSessionLockOne + "\r\n" +
          UserInterfaceStrings.LoginNotificationSessionLockTwo
        : UserInterfaceStrings.LoginNotificationNormal;
    }

    private void ShowNoRolesAvailable(string reason)
    {
      // The reason becomes the message, so a null or empty reason makes PresentNotification throw.
      PresentNotification(ToolTipIcon.Error, UserInterfaceStrings.LoggedOutSentenceCase, reason);
    }

    private void ShowNotification(string message)
    {
      PresentNotification(ToolTipIcon.Info, UserInterfaceStrings.AppTitle, message);
    }

    private void PresentNotification(ToolTipIcon toolTipIcon, string title, string message)
    {
      // Title and message must both be non-empty, and an empty string is reported with
      // ArgumentNullException just like null. If either check fails, nothing on the view is
      // changed.
      if (string.IsNullOrEmpty(title))
      {
        throw new ArgumentNullException("title");
      }

      if (string.IsNullOrEmpty(message))
      {
        throw new ArgumentNullException("message");
      }

      // The timeout is read from configuration on each call. Type, title and message are set on
      // the view first, because ShowNotification receives only the timeout.
      var bubbleTimeout = ConfigReader.Instance.GetInt32(ConfigurationKeys.NotificationBubbleTimeout);
      _view.NotificationType = toolTipIcon;
      _view.NotificationTitle = title;
      _view.NotificationMessage = message;
      _view.ShowNotification(bubbleTimeout);
    }
  }
}
