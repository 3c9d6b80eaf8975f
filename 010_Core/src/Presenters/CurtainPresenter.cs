/*
 * Keeps the curtain form's visibility in step with events. A curtain request shows it, and a
 * Windows unlock or a log-out hides it. Each change goes through RunOnThread with the UI thread
 * given at construction.
 */
using System.Threading;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Observers;
using GARRADEX.SpineClient.Events;

namespace Core.Presenters
{
    /// <summary>
    /// Covers the screen while Windows locks and the desktop switches, and uncovers it once Windows
    /// is unlocked or the session has ended. Closing the curtain ends the application.
    /// </summary>
    public class CurtainPresenter : ICurtainObserver
    {
        private readonly ICurtainForm _view;
        private readonly ApplicationController _applicationController;
        private readonly Thread _mainUIThread;

        /// <summary>
        /// mainUIThread is kept for every later visibility change, whichever thread raised the
        /// event.
        /// </summary>
        public CurtainPresenter(ICurtainForm view, IEventAggregator eventAggregator, ApplicationController applicationController, Thread mainUIThread)
        {
            _view = view;
            _applicationController = applicationController;
            _mainUIThread = mainUIThread;

            // Subscriptions are made here, not in Start, so events already move the view before
            // Start attaches the presenter.
            eventAggregator.GetEvent<OnShowCurtainEvent>().Subscribe(x => ShowCurtain());
            eventAggregator.GetEvent<OnWindowsUnlockedEvent>().Subscribe(x => HideCurtain());
            eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x => HideCurtain());
        }

        public void Start()
        {
            _view.AttachPresenter(this);
        }

        public void ShowCurtain()
        {
            this.RunOnThread(_mainUIThread, () => _view.IsVisible = true);
        }

        public void HideCurtain()
        {
            this.RunOnThread(_mainUIThread, () => _view.IsVisible = false);
        }

        public void ExitTheApplication()
        {
            _applicationController.ApplicationExit();
        }
    }
}
