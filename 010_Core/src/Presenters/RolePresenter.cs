/*
 * Shows the role-selection form with the roles from the role-selection event and passes the user's
 * choice to the Spine connection. The form closes on Windows lock and on Spine login. Certificate
 * withdrawal, and a Windows unlock outside normal mode, drop the Spine connection when the form is
 * open. A failed role selection is logged and also ends in a disconnect. Start must attach the
 * presenter to the view before the view can call back into it.
 */
using Core.Certificates;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using NLog;
using System;
using System.Linq;
using System.Windows;

namespace Core.Presenters
{
  public class RolePresenter : IRoleObserver
  {
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    private readonly ISelectRoleForm view;
    private readonly IEventAggregator eventAggregator;
    private readonly ISpineConnection spineConnection;
    private readonly IKeyboardProvider keyboardProvider;
    private readonly IMode _mode;
    private readonly CertificatesContext _certificatesContext;

    public RolePresenter(ISelectRoleForm view, IEventAggregator eventAggregator, ISpineConnection spineConnection, IKeyboardProvider keyboardProvider, CertificatesContext certificatesContext, IMode mode)
    {
      this.view = view;
      this.eventAggregator = eventAggregator;
      this.spineConnection = spineConnection;
      this.keyboardProvider = keyboardProvider;
      _mode = mode;
      _certificatesContext = certificatesContext;

      this.eventAggregator.GetEvent<OnRoleSelectionRequiredEvent>().Subscribe(
        x =>
              {
                // Roles are copied into an array before ShowRoles. They are shown only while a
                // certificate is active; otherwise the event is ignored.
                var roles = x.ToArray();
                ShowRoles(roles);
              });

      eventAggregator.GetEvent<GARRADEX.ICardServiceProvider.Events.OnCertificateWithdrawnEvent>().Subscribe(x => CancelRoleChange());
      eventAggregator.GetEvent<OnWindowsUnlockedEvent>().Subscribe(x => HandleWindowsUnlocked());
      eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x=> Close());
      eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Subscribe(x => Close());
    }

    public void Start()
    {
      view.AttachPresenter(this);
    }

    public void ShowKeyboard()
    {
      keyboardProvider.ShowKeyboard();
    }

    public void HideKeyboard()
    {
      keyboardProvider.HideKeyboard();
    }

    private void ShowRoles(IJobRole[] roles)
    {
      if (_certificatesContext.ActiveCertificate != null)
      {
        view.UpdateRoleList(roles);
      }
    }

    private void Close()
    {
      // Acts only when the form is visible, so a second close event changes nothing.
      if (view.IsVisible)
      {
        view.IsVisible = false;
        keyboardProvider.HideKeyboard();
      }
    }

    private void HandleWindowsUnlocked()
    {
      // In normal mode an unlock leaves the form open. In other modes an open form leads to a
      // disconnect and close.
      if (view.IsVisible && !_mode.IsNormalMode)
      {
        spineConnection.Disconnect(true);
        Close();
      }
    }

    public void CancelRoleChange()
    {
      // When the form is not visible, certificate withdrawal leaves the connection untouched.
      if (view.IsVisible)
      {
        spineConnection.Disconnect(true);
        Close();
      }
    }

    public bool IsRoleFormVisible()
    {
      return view.IsVisible;
    }

    public void RoleSelected()
    {
      try
      {
        // The view's selected role is passed as it stands. Any exception from SetRole or from
        // hiding the keyboard is logged, and the connection is then disconnected.
        spineConnection.SetRole(view.SelectedRole);
        keyboardProvider.HideKeyboard();
      }
      catch (Exception e)
      {
        Logger.Error("Failed to set the selected role.", e);
        spineConnection.Disconnect(true);
      }
    }
  }
}
