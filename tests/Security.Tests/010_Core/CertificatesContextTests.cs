using Core.Certificates;
using Core.Events;
using GARRADEX.CardCAPICSP;
using GARRADEX.ICardServiceProvider;
using GARRADEX.ICardServiceProvider.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using Xunit;

namespace Security.Tests.Core
{
    [Collection("ConfigReader")]
    public class CertificatesContextTests
    {
        /// <summary>A card in the stand-in reader, as the reader listener announces it.</summary>
        private static ICertificateProvider InsertCard(CoreContainer core, string reader)
        {
            var card = new SmartCardCertificateProvider(core.Events, new ASyncDelegateWorker(), new ASyncDelegateWorker(), reader, false);
            core.Events.GetEvent<OnCertificateIdentifiedEvent>().Publish(card);
            return card;
        }

        [Fact]
        public void CardsGoingInAndOutAreKeptAndTheLastOneOutIsAnnounced()
        {
            using (var core = new CoreContainer())
            {
                var context = core.Resolve<CertificatesContext>();
                var noneLeft = core.Record<OnNoCardsRemainingEvent, object>();

                var first = InsertCard(core, "Reader 0");
                var second = InsertCard(core, "Reader 1");
                Assert.Equal(new[] { first, second }, context.CertificatesIdentified.ConvertAll(x => x.CertificateProvider));

                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(first.Id);
                Assert.Same(second, context.CertificatesIdentified[0].CertificateProvider);
                Assert.True(noneLeft.None(0));

                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(second.Id);
                Assert.Empty(context.CertificatesIdentified);
                noneLeft.Next();
            }
        }

        public enum Mode { Normal, SessionPersistence, Mobility }

        [Theory]
        [InlineData(Mode.Normal)]
        [InlineData(Mode.SessionPersistence)]
        [InlineData(Mode.Mobility)]
        public void WithdrawingTheSessionsCardLogsOffInNormalModeLocksWithSessionPersistenceAndLeavesMobilityToItsTimers(Mode mode)
        {
            using (var core = new CoreContainer(
                (ConfigurationKeys.SessionLockPersistence_Enabled, (mode == Mode.SessionPersistence).ToString()),
                (ConfigurationKeys.EnhancedNormalMode, "False")))
            {
                var context = core.Resolve<CertificatesContext>();
                var present = core.Record<ActiveCertificateChangedEvent, bool>();
                var locked = core.Record<OnSpineSessionLockedEvent, object>();
                core.Resolve<IMode>().IsMobilityPersistenceEnabled = mode == Mode.Mobility;
                var card = InsertCard(core, "Reader 0");
                context.ActiveCertificate = context.CertificatesIdentified[0];
                Assert.True(present.Next());
                var spine = core.LogIn();

                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(card.Id);

                Assert.False(present.Next());
                Assert.Null(context.ActiveCertificate);
                Assert.Equal(mode != Mode.Normal, spine.IsLoggedIn);
                Assert.Equal(mode == Mode.SessionPersistence, spine.IsLocked);
                Assert.Equal(mode == Mode.SessionPersistence, !locked.None(500));
            }
        }

        [Fact]
        public void ACardInsertedWhileTheSessionIsLockedIsCheckedAgainstTheSessionsCard()
        {
            using (var core = new CoreContainer())
            {
                core.Resolve<CertificatesContext>();
                var matching = core.Record<OnCertificateMatchingEvent, object>();
                var mismatch = core.Record<CertificateMismatchEvent, object>();
                var match = core.Record<OnCertificateMatchEvent, object>();
                var spine = core.LogIn();
                spine.IsLocked = true;

                // The stand-in card gives no certificate (reading it needs Windows' card store), so
                // it cannot be the session's card.
                InsertCard(core, "Reader 0");

                matching.Next();
                mismatch.Next(20000);
                Assert.True(match.None(0));
                Assert.True(spine.IsLocked);
            }
        }
    }
}
