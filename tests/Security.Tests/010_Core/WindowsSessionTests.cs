/*
 * Tests the Windows session's lock tracking and the desktop switching inside a core container. No
 * real Windows event arrives in a test, so session switches are handed to the session's private
 * handler by reflection. Lock-type reasons mark the session locked and publish the locked event,
 * the matching reasons undo that, and any other reason changes nothing. The desktop test logs in
 * and checks that input moves to the second desktop and back to the main one on disconnect. The
 * last theory turns on session lock persistence and checks that the curtain, the connection's lock
 * and the post-unlock desktop switch happen only when logged in.
 */
using System;
using System.Reflection;
using System.Threading;
using Core;
using Core.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.Core
{
    /// <summary>
    /// The ConfigReader collection keeps these tests from running in parallel with other classes
    /// that change ConfigReader's values.
    /// </summary>
    [Collection("ConfigReader")]
    public class WindowsSessionTests
    {
        /// <summary>
        /// Windows raises SystemEvents.SessionSwitch, which ListenForSessionChanges hands to this
        /// handler; nothing raises it here, so the tests hand the switch over the same way.
        /// </summary>
        internal static void SessionSwitch(IWindowsSession session, SessionSwitchReason reason)
        {
            // The sender is passed as null. If the private handler is renamed, GetMethod returns
            // null and Invoke throws NullReferenceException.
            typeof(WindowsSession).GetMethod("SystemEvents_SessionSwitch", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(session, new object[] { null, new SessionSwitchEventArgs(reason) });
        }

        [Theory]
        [InlineData(SessionSwitchReason.SessionLock, SessionSwitchReason.SessionUnlock)]
        [InlineData(SessionSwitchReason.ConsoleDisconnect, SessionSwitchReason.ConsoleConnect)]
        [InlineData(SessionSwitchReason.RemoteDisconnect, SessionSwitchReason.RemoteConnect)]
        public void LockingMarksTheSessionLockedAndTellsTheOthersAndUnlockingUndoesIt(SessionSwitchReason lockReason, SessionSwitchReason unlockReason)
        {
            using (var core = new CoreContainer())
            {
                var locked = core.Record<OnWindowsLockedEvent, object>();
                var unlocked = core.Record<OnWindowsUnlockedEvent, object>();
                var session = core.Resolve<IWindowsSession>();

                // Each row pairs a lock-type reason with the reason that undoes it: session,
                // console and remote.
                SessionSwitch(session, lockReason);
                locked.Next();
                Assert.True(session.IsLocked());

                SessionSwitch(session, unlockReason);
                unlocked.Next();
                Assert.False(session.IsLocked());
                // Next has already taken the one lock event, so a count of 0 means the unlock
                // published no second lock.
                Assert.Equal(0, locked.Count);
            }
        }

        [Fact]
        public void OtherSessionSwitchesChangeNothing()
        {
            using (var core = new CoreContainer())
            {
                var locked = core.Record<OnWindowsLockedEvent, object>();
                var unlocked = core.Record<OnWindowsUnlockedEvent, object>();
                var session = core.Resolve<IWindowsSession>();

                // SessionLogon belongs to none of the lock or unlock pairs.
                SessionSwitch(session, SessionSwitchReason.SessionLogon);

                // The 500 wait covers both checks, so the unlocked event is then checked with no
                // wait.
                Assert.True(locked.None(500));
                Assert.True(unlocked.None(0));
                Assert.False(session.IsLocked());
            }
        }

        [Fact]
        public void ASecondDesktopPromptTakesTheInputAndTheLogOutGivesItBackToTheMainDesktop()
        {
            using (var core = new CoreContainer())
            {
                var switching = core.Resolve<IDesktopSwitching>();
                var desktops = core.Resolve<INativeDesktop>();
                // Reads DesktopSwitching's private handle fields by name, so renaming either field
                // breaks this test.
                Func<string, IntPtr> handle = name => (IntPtr)typeof(DesktopSwitching).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(switching);
                // The log-in comes first because the disconnect later in the test is what returns
                // input to the main desktop.
                var spine = core.LogIn();
                switching.VerifyOnMainDesktop();

                // What the card-removed prompt and the re-verification form call while they show.
                switching.VerifyOnSecondDesktop();
                Assert.True(desktops.IsInputDesktop(handle("_hSecondDesktop")));

                spine.Disconnect(false);
                // SpinUntil polls for up to 5000 ms because the move back is not awaited by
                // Disconnect.
                Assert.True(SpinWait.SpinUntil(() => desktops.IsInputDesktop(handle("_hMainDesktop")), 5000));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OutsideNormalModeALockCoversTheScreenAndLocksTheSessionAndTheUnlockMovesToTheSecondDesktop(bool loggedIn)
        {
            // With session lock persistence enabled, the lock takes the path the test name calls
            // outside normal mode.
            using (var core = new CoreContainer((ConfigurationKeys.SessionLockPersistence_Enabled, "True")))
            {
                var curtain = core.Record<OnShowCurtainEvent, object>();
                var locked = core.Record<OnWindowsLockedEvent, object>();
                var switched = core.Record<OnDesktopSwitchedAfterWindowsUnlock, object>();
                var unlocked = core.Record<OnWindowsUnlockedEvent, object>();
                var session = core.Resolve<IWindowsSession>();
                // When not logged in, the connection is only resolved, so IsLocked can still be
                // read.
                var spine = loggedIn ? core.LogIn() : core.Resolve<ISpineConnection>();

                SessionSwitch(session, SessionSwitchReason.SessionLock);
                locked.Next();
                // The curtain shows exactly once when logged in and not at all otherwise.
                Assert.Equal(loggedIn, curtain.Count == 1);
                // The connection hears of the lock after the others.
                Assert.Equal(loggedIn, SpinWait.SpinUntil(() => spine.IsLocked, 2000));

                SessionSwitch(session, SessionSwitchReason.SessionUnlock);
                unlocked.Next();
                // The desktop switch after the unlock is recorded once, and only when logged in.
                Assert.Equal(loggedIn, switched.Count == 1);
            }
        }
    }
}
