/*
 * Tests how ApplicationController logs off or locks the session. Each test builds a CoreContainer,
 * optionally with registry settings, and resolves the controller, which creates it before any
 * event it must react to is published. Recorders then subscribe on the publisher's thread. The
 * test logs in against StandInSpine and publishes the triggering event with a null payload.
 * Results are checked on the connection and on the recorded events, with Next waiting for an event
 * and None waiting a fixed time for its absence.
 */
using System.Reflection;
using Core;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using Xunit;

namespace Security.Tests.Core
{
    [Collection("ConfigReader")]
    public class ApplicationControllerTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SessionExpiryLogsOffAndTellsTheUserOnlyWhileLoggedIn(bool loggedIn)
        {
            using (var core = new CoreContainer())
            {
                // Resolving creates the controller, and that must happen before any of its events
                // is published.
                core.Resolve<ApplicationController>();
                var notices = core.Record<OnNotificationEvent, string>();
                // Recorders subscribe before the log-in, so no event published during it is
                // missed.
                var loggedOut = core.Record<OnLoggedOutOfSpineEvent, string>();
                if (loggedIn)
                {
                    core.LogIn();
                }

                // The payload is null; only the event itself matters.
                core.Events.GetEvent<OnSpineSessionExpiredEvent>().Publish(null);

                // The connection is logged off in both cases.
                Assert.False(core.Resolve<ISpineConnection>().IsLoggedIn);
                if (loggedIn)
                {
                    // Waits up to the default five seconds for the log-off event.
                    loggedOut.Next();
                    Assert.Equal(UserInterfaceStrings.LogoffSessionTimedOut, notices.Next());
                }
                else
                {
                    // Half a second without a notice counts as the user not being told.
                    Assert.True(notices.None(500));
                }
            }
        }

        [Fact]
        public void StayingLockedPastTheLimitLogsOffButUnlockingFirstDoesNotInNormalMode()
        {
            // A two-second limit, with session persistence and enhanced normal mode off, i.e.
            // normal mode.
            using (var core = new CoreContainer(
                (ConfigurationKeys.TimeAllowedLockedUntilLogoffInSeconds, "2"),
                (ConfigurationKeys.SessionLockPersistence_Enabled, "False"),
                (ConfigurationKeys.EnhancedNormalMode, "False")))
            {
                core.Resolve<ApplicationController>();
                var loggedOut = core.Record<OnLoggedOutOfSpineEvent, string>();
                core.LogIn();

                core.Events.GetEvent<OnWindowsLockedEvent>().Publish(null);
                core.Events.GetEvent<OnWindowsUnlockedEvent>().Publish(null);
                // A lock followed at once by an unlock: nothing should log off within 3.5 seconds,
                // which is 1.5 seconds past the limit.
                Assert.True(loggedOut.None(3500));

                core.Events.GetEvent<OnWindowsLockedEvent>().Publish(null);
                // Staying locked this time, the two-second limit should log off well inside Next's
                // five seconds.
                loggedOut.Next();
            }
        }

        /// <summary>
        /// Traced: a setting of 25800 stays 25800, while 25801 is capped to 25800.
        /// </summary>
        [Theory]
        [InlineData("25800", 25800)]
        [InlineData("25801", 25800)]
        public void TheLockedTimeLimitIsCapped(string setting, int limit)
        {
            using (var core = new CoreContainer((ConfigurationKeys.TimeAllowedLockedUntilLogoffInSeconds, setting)))
            {
                var controller = core.Resolve<ApplicationController>();
                // The limit is a private property, so it is read by reflection.
                var property = typeof(ApplicationController).GetProperty("TimeAllowedLockedUntilLogoff", BindingFlags.NonPublic | BindingFlags.Instance);

                Assert.Equal(limit, property.GetValue(controller));
            }
        }

        [Fact]
        public void TheThirdUnlockAttemptWhileTheSessionIsLockedLogsOff()
        {
            using (var core = new CoreContainer())
            {
                core.Resolve<ApplicationController>();
                var notices = core.Record<OnNotificationEvent, string>();
                var loggedOut = core.Record<OnLoggedOutOfSpineEvent, string>();
                var spine = core.LogIn();
                // The session counts as locked, which is when unlock attempts are counted.
                spine.IsLocked = true;

                var attempt = core.Events.GetEvent<OnIncrementLogoffCounterRequestEvent>();
                attempt.Publish(null);
                attempt.Publish(null);
                // Two attempts leave the session logged in.
                Assert.True(spine.IsLoggedIn);

                // The third attempt logs off and tells the user why.
                attempt.Publish(null);
                loggedOut.Next();
                Assert.Equal(UserInterfaceStrings.TooManyUnlockAttemptsNotification, notices.Next());
            }
        }

        /// <summary>
        /// A limit of zero seconds makes any idle time too long, so the curtain shows; 100000
        /// seconds is never reached.
        /// </summary>
        [Theory]
        [InlineData("0", true)]
        [InlineData("100000", false)]
        public void TheSessionTimerLocksWindowsOnceTheUserHasBeenIdleTooLong(string idleSeconds, bool locks)
        {
            // Outside normal mode, locking also shows the curtain, which makes the lock visible here.
            using (var core = new CoreContainer(
                (ConfigurationKeys.SecondsAllowedIdleBeforeLogoff, idleSeconds),
                (ConfigurationKeys.SessionLockPersistence_Enabled, "True")))
            {
                core.Resolve<ApplicationController>();
                // The curtain event serves as the sign that Windows was locked.
                var curtain = core.Record<OnShowCurtainEvent, object>();
                core.LogIn();

                core.Events.GetEvent<OnSessionTimerElapsedEvent>().Publish(null);

                // Locks exactly when the curtain is shown within two seconds.
                Assert.Equal(locks, !curtain.None(2000));
            }
        }
    }
}
