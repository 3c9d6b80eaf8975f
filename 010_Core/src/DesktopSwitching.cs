/*
 * Moves the user's input between the main desktop and the second desktop that the
 * re-verification and card-removed forms live on. After a Windows unlock with a national session
 * signed in, it switches to the second desktop and announces it, so the re-verification form can
 * open there; while those forms show, they give it the input; once the session is unlocked, the
 * card matched or the session ended it switches back. Windows may refuse a switch
 * for a moment (for example while the lock screen closes), so each switch is tried
 * DesktopSwitchTries times, DesktopSwitchTryInterval milliseconds apart.
 */
using System;
using System.Threading;
using Core.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient.Events;

namespace Core
{
    public class DesktopSwitching : IDesktopSwitching
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator _eventAggregator;
        private readonly IntPtr _hMainDesktop;
        private readonly IntPtr _hSecondDesktop;
        private readonly INativeDesktop _nativeDesktop;
        private readonly IAppsOnSecondDesktop _appsOnSecondDesktop;
        private readonly IDelegateWorker _delegateWorker;
        private volatile bool _isLoggedIn;
        private volatile bool _isOnSecondDesktop;

        public DesktopSwitching(IEventAggregator eventAggregator, IntPtr hMainDesktop, IntPtr hSecondDesktop, INativeDesktop nativeDesktop,
            IAppsOnSecondDesktop appsOnSecondDesktop, IMode mode, IDelegateWorker delegateWorker)
        {
            _eventAggregator = eventAggregator;
            _hMainDesktop = hMainDesktop;
            _hSecondDesktop = hSecondDesktop;
            _nativeDesktop = nativeDesktop;
            _appsOnSecondDesktop = appsOnSecondDesktop;
            _delegateWorker = delegateWorker;

            _eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Subscribe(x => _isLoggedIn = true);
            _eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Subscribe(x =>
            {
                _isLoggedIn = false;
                ReturnToMainDesktop();
            });
            _eventAggregator.GetEvent<OnSpineSessionUnlockedEvent>().Subscribe(x => ReturnToMainDesktop());
            _eventAggregator.GetEvent<OnCertificateMatchEvent>().Subscribe(x => ReturnToMainDesktop());
        }

        public void VerifyOnMainDesktop()
        {
            _isOnSecondDesktop = false;
            if (!_nativeDesktop.IsInputDesktop(_hMainDesktop))
            {
                Switch(_hMainDesktop);
            }
        }

        /// <summary>
        /// Called while a form of the second desktop shows: gives that desktop the input if it has not.
        /// </summary>
        public void VerifyOnSecondDesktop()
        {
            if (!_nativeDesktop.IsInputDesktop(_hSecondDesktop))
            {
                _isOnSecondDesktop = true;
                Switch(_hSecondDesktop);
            }
        }

        public void HandleWindowsLocking()
        {
            // The lock screen has the input now; Windows returns to the main desktop on unlock.
            _isOnSecondDesktop = false;
        }

        public void HandleWindowsUnlocked()
        {
            if (!_isLoggedIn)
            {
                return;
            }

            _isOnSecondDesktop = true;
            Switch(_hSecondDesktop);
            _eventAggregator.GetEvent<OnDesktopSwitchedAfterWindowsUnlock>().Publish(null);
        }

        private void ReturnToMainDesktop()
        {
            if (!_isOnSecondDesktop)
            {
                return;
            }

            _isOnSecondDesktop = false;
            _delegateWorker.Start<IntPtr, bool>(Switch, null, _hMainDesktop);
        }

        private bool Switch(IntPtr hDesktop)
        {
            var tries = ConfigReader.Instance.GetInt32(ConfigurationKeys.DesktopSwitchTries);
            var interval = ConfigReader.Instance.GetInt32(ConfigurationKeys.DesktopSwitchTryInterval);

            for (var attempt = 1; attempt <= Math.Max(tries, 1); attempt++)
            {
                if (_nativeDesktop.SwitchDesktop(hDesktop))
                {
                    Logger.Debug("DesktopSwitching - switched to desktop {0} on attempt {1}.", hDesktop, attempt);
                    return true;
                }

                Thread.Sleep(interval);
            }

            Logger.Warn("DesktopSwitching - could not switch to desktop {0}.", hDesktop);
            return false;
        }
    }
}
