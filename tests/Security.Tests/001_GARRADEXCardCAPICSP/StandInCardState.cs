using System;
using System.IO;

namespace Security.Tests.CardCAPICSP
{
    /// <summary>
    /// A state file of the test's own for the stand-in card reader (stubs/native/winscard.c),
    /// named by SECURITY_CARD_STATE while the test runs.
    /// </summary>
    public abstract class StandInCardState : IDisposable
    {
        private readonly string _savedCardState = Environment.GetEnvironmentVariable("SECURITY_CARD_STATE");
        protected readonly string _cardState = Path.Combine(Path.GetTempPath(), "security-card-" + Guid.NewGuid().ToString("N"));

        protected StandInCardState()
        {
            Environment.SetEnvironmentVariable("SECURITY_CARD_STATE", _cardState);
        }

        public virtual void Dispose()
        {
            File.Delete(_cardState);
            Environment.SetEnvironmentVariable("SECURITY_CARD_STATE", _savedCardState);
        }
    }
}
