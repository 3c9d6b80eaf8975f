using System.Reflection;
using Core;
using GARRADEX.SpineClient.Events;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.Core
{
    [Collection("ConfigReader")]
    public class WindowsSessionTests
    {
        /// <summary>
        /// Windows raises SystemEvents.SessionSwitch, which ListenForSessionChanges hands to this
        /// handler; nothing raises it here, so the tests hand the switch over the same way.
        /// </summary>
        internal static void SessionSwitch(IWindowsSession session, SessionSwitchReason reason)
        {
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

                SessionSwitch(session, lockReason);
                locked.Next();
                Assert.True(session.IsLocked());

                SessionSwitch(session, unlockReason);
                unlocked.Next();
                Assert.False(session.IsLocked());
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

                SessionSwitch(session, SessionSwitchReason.SessionLogon);

                Assert.True(locked.None(500));
                Assert.True(unlocked.None(0));
                Assert.False(session.IsLocked());
            }
        }
    }
}
