/*
 * Offers a lock-or-log-out choice after the national session reports a lock. RequestUserChoice
 * shows the card-removed view only when Windows is unlocked, the re-verification form is hidden,
 * and session persistence is on without mobility persistence. The view's selection comes back
 * through OnOptionSelected, which either locks the workstation or disconnects. Identifying a card
 * while the view is open hands over to VerificationPresenter2 through a two-factor re-verification
 * request.
 */
namespace Core.Presenters;

using NLog;
using System;

using global::GARRADEX.ICardServiceProvider.Events;

using global::GARRADEX.NeoCrossCutter;
using global::GARRADEX.NeoCrossCutter.Observers;

using global::GARRADEX.SpineClient;
using global::GARRADEX.SpineClient.Events;

using Core.Certificates;

using global::Core.Events;

using global::Core.Presentables;

public class CardRemovedPresenter : ICardRemovedObserver
{

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    private readonly ICardRemovedView view;
    private readonly IEventAggregator eventAggregator;
    private readonly IWindowsSession windowsSession;
    private readonly CertificatesContext certificatesContext;
    private readonly ISpineConnection spineConnection;
    private readonly IVerificationObserver2 verificationPresenter2;
    private readonly IMode _mode;
    private readonly IDesktopSwitching _desktopSwitching;
    private bool disposed;
    private readonly Object lockObject = new Object();
    public int SecondsToWait { get; set; }

    public CardRemovedPresenter(ICardRemovedView view, IEventAggregator eventAggregator, IWindowsSession windowsSession, ISpineConnection spineConnection, CertificatesContext certificatesContext, IVerificationObserver2 verificationPresenter2, IMode mode, IDesktopSwitching desktopSwitching)
    {
        this.view = view;
        this.eventAggregator = eventAggregator;
        this.windowsSession = windowsSession;
        this.spineConnection = spineConnection;
        this.certificatesContext = certificatesContext;
        this.verificationPresenter2 = verificationPresenter2;
        this._mode = mode;
        this._desktopSwitching = desktopSwitching;

        this.eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => HideView());
        this.eventAggregator.GetEvent<OnWindowsLockedEvent>().Subscribe(x => HandleWindowsLocking());
        this.eventAggregator.GetEvent<OnWindowsUnlockedEvent>()
            .Subscribe(x => HandleWindowsUnlocked());
        // Publishing the two-factor event makes VerificationPresenter2 open its PIN form; the view
        // is hidden whether or not it was showing.
        this.eventAggregator.GetEvent<OnCertificateIdentifiedEvent>()
             .Subscribe(x =>
             {
                 if (view.IsVisible)
                 {
                     this.eventAggregator.GetEvent<OnTwoFactorReverificationMandatoryEvent>().Publish(null);
                 }

                 HideView();
             });
        this.eventAggregator.GetEvent<OnSpineSessionLockedEvent>().Subscribe(x => RequestUserChoice());
    }

    void HandleWindowsLocking()
    {
        // The lock stops hiding on Windows lock from interleaving with RequestUserChoice, which
        // checks and then shows the view under the same lock.
        lock (lockObject)
        {
            Logger.Debug("CardRemovedPresenter - HandleWindowsLocking");
            HideView();
        }
    }

    public void CheckOnSecondDesktop()
    {
        _desktopSwitching.VerifyOnSecondDesktop();
    }

    public void RequestUserChoice()
    {
        lock (lockObject)
        {
            // With Windows already locked, or with the verification form open, nothing is shown,
            // so this view does not open over the verification form.
            if (!windowsSession.IsLocked())
            {
                if (!verificationPresenter2.IsVisible())
                {
                    Logger.Debug("CardRemovedPresenter - RequestUserChoice");

                    // Any mode with mobility persistence, or without session persistence, shows
                    // nothing here.
                    if (!_mode.IsMobilityPersistenceEnabled && _mode.IsSessionPersistenceEnabled)
                    {
                        // ShouldLockScreen is set true before showing, so OnOptionSelected chooses
                        // LockScreen unless the view clears it.
                        view.ShouldLockScreen = true;
                        view.IsVisible = true;
                    }
                }
            }
        }
    }

    public void Start()
    {
        view.AttachPresenter(this);
    }

    void HideView()
    {
        view.IsVisible = false;
    }

    void HandleWindowsUnlocked()
    {
        view.IsVisible = false;
    }

    /// <summary>
    /// Hides the view first, then maps ShouldLockScreen to the decision: true locks the
    /// workstation, false logs out of the national session.
    /// </summary>
    public void OnOptionSelected()
    {
        HideView();

        var decision = CardRemovalOption.LogOut;
        if (view.ShouldLockScreen)
            decision = CardRemovalOption.LockScreen;

        HandleUserDecision(decision);
    }

    void HandleUserDecision(CardRemovalOption decision)
    {
        if (decision == CardRemovalOption.LogOut)
        {
            Logout();
        }
        else
        {
            // Locking is skipped when Windows is already locked, so no second lock call is made.
            if (!windowsSession.IsLocked())
            {
                Logger.Debug("Locking Windows from HandleUserDecision in CardRemovedPresenter.");
                windowsSession.LockWorkstation();
            }
        }
    }

    public void Logout()
    {        
        spineConnection.Disconnect(true);
    }


    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposed)
            return;
        if (disposing)
        {

        }

        disposed = true;
    }
}
