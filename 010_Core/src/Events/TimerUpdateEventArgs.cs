using System;

namespace Core.Events
{
    /// <summary>
    /// The remaining seconds of the mobility re-verification timers, published once a second
    /// while mobility persistence is active; zero means the timer is not running.
    /// </summary>
    public class TimerUpdateEventArgs : EventArgs
    {
        public TimerUpdateEventArgs(DateTime timeStarted, int idleSecondsRemaining, int oneFactorSecondsRemaining, int twoFactorSecondsRemaining)
        {
            TimeStarted = timeStarted;
            IdleSecondsRemaining = idleSecondsRemaining;
            OneFactorSecondsRemaining = oneFactorSecondsRemaining;
            TwoFactorSecondsRemaining = twoFactorSecondsRemaining;
        }

        public DateTime TimeStarted { get; }
        public int IdleSecondsRemaining { get; }
        public int OneFactorSecondsRemaining { get; }
        public int TwoFactorSecondsRemaining { get; }
    }
}
