/*
 * Tests CertificatesContext's tracking of cards and how it reacts to the session's card going out
 * and coming back. InsertCard publishes a SmartCardCertificateProvider on
 * OnCertificateIdentifiedEvent, as the reader listener would. InsertSessionCard also sets, by
 * reflection, the loader's private certificate to the software card's, so that the card matches
 * the logged-in session. Each test resolves the context before publishing, and records events to
 * check what follows a withdrawal or insertion in normal, session-persistence and mobility modes.
 */
using Core.Certificates;
using Core.Events;
using System.Reflection;
using Core.CertificateHandlers;
using GARRADEX.CardCAPICSP;
using GARRADEX.ICardServiceProvider;
using GARRADEX.ICardServiceProvider.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Threading;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using Security.Tests.SpineClient;
using Xunit;

namespace Security.Tests.Core
{
    [Collection("ConfigReader")]
    public class CertificatesContextTests
    {
        /// <summary>A card in the stand-in reader, as the reader listener announces it.</summary>
        private static ICertificateProvider InsertCard(CoreContainer core, string reader)
        {
            // Each card gets two workers of its own, with the reader's name identifying it.
            var card = new SmartCardCertificateProvider(core.Events, new ASyncDelegateWorker(), new ASyncDelegateWorker(), reader, false);
            // Published as the reader listener announces a card; the context adds a loader for it.
            core.Events.GetEvent<OnCertificateIdentifiedEvent>().Publish(card);
            return card;
        }

        /// <summary>
        /// The session's card put in: its certificate is the software card's, as reading the card
        /// (on Windows only) would give it.
        /// </summary>
        private static ICertificateProvider InsertSessionCard(CoreContainer core)
        {
            var card = InsertCard(core, "Reader 0");
            // Finds the loader the context made for this card by comparing providers.
            var loader = core.Resolve<CertificatesContext>().CertificatesIdentified.Find(x => x.CertificateProvider == card);
            // Sets the loader's private certificate field, as a read on Windows would.
            typeof(CertificateLoader).GetField("_certificate", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(loader, SoftwareCard.Certificate(StandInSpine.OneRole));
            return card;
        }

        [Fact]
        public void CardsGoingInAndOutAreKeptAndTheLastOneOutIsAnnounced()
        {
            using (var core = new CoreContainer())
            {
                var context = core.Resolve<CertificatesContext>();
                var noneLeft = core.Record<OnNoCardsRemainingEvent, object>();

                // Cards are kept in the order they are announced.
                var first = InsertCard(core, "Reader 0");
                var second = InsertCard(core, "Reader 1");
                Assert.Equal(new[] { first, second }, context.CertificatesIdentified.ConvertAll(x => x.CertificateProvider));

                // Withdrawals name the card by its Id.
                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(first.Id);
                Assert.Same(second, context.CertificatesIdentified[0].CertificateProvider);
                // With one card still in, no none-left event is published; the check does not
                // wait.
                Assert.True(noneLeft.None(0));

                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(second.Id);
                Assert.Empty(context.CertificatesIdentified);
                // The last card out empties the list and is announced.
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
            // Session persistence is on only in its own mode; mobility is switched on through
            // IMode below.
            using (var core = new CoreContainer(
                (ConfigurationKeys.SessionLockPersistence_Enabled, (mode == Mode.SessionPersistence).ToString()),
                (ConfigurationKeys.EnhancedNormalMode, "False")))
            {
                var context = core.Resolve<CertificatesContext>();
                // The payload is true while an active certificate is present.
                var present = core.Record<ActiveCertificateChangedEvent, bool>();
                var locked = core.Record<OnSpineSessionLockedEvent, object>();
                core.Resolve<IMode>().IsMobilityPersistenceEnabled = mode == Mode.Mobility;
                var card = InsertCard(core, "Reader 0");
                context.ActiveCertificate = context.CertificatesIdentified[0];
                // Making the card active publishes true.
                Assert.True(present.Next());
                var spine = core.LogIn();

                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(card.Id);

                // Withdrawing the active card publishes false and clears it.
                Assert.False(present.Next());
                Assert.Null(context.ActiveCertificate);
                // Traced: Normal is logged off and not locked; SessionPersistence stays logged in,
                // is locked and publishes the lock; Mobility stays logged in, is not locked and
                // publishes no lock within half a second.
                Assert.Equal(mode != Mode.Normal, spine.IsLoggedIn);
                Assert.Equal(mode == Mode.SessionPersistence, spine.IsLocked);
                Assert.Equal(mode == Mode.SessionPersistence, !locked.None(500));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheSessionsCardBackInEndsOnlyACardOnlyReverificationAndAnnouncesTheUnlock(bool mobility)
        {
            // Mobility runs with session persistence off, the non-mobility case with it on; the
            // one-factor timer is two seconds.
            using (var core = new CoreContainer(
                (ConfigurationKeys.SessionLockPersistence_Enabled, (!mobility).ToString()),
                (ConfigurationKeys.EnhancedNormalMode, "False"),
                (ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, "2")))
            {
                var context = core.Resolve<CertificatesContext>();
                var oneFactor = core.Record<OnOneFactorReverificationMandatoryEvent, object>();
                var unlocked = core.Record<OnSpineSessionUnlockedEvent, object>();
                var match = core.Record<OnCertificateMatchEvent, object>();
                core.Resolve<IMode>().IsMobilityPersistenceEnabled = mobility;
                // The session's card carries the software card's certificate, so it can match the
                // session when it comes back.
                var card = InsertSessionCard(core);
                context.ActiveCertificate = context.CertificatesIdentified[0];
                var spine = core.LogIn();

                // Session persistence locks for a card-and-PIN re-verification; mobility's
                // one-factor timer, which the card out restarts, locks for the card alone.
                core.Events.GetEvent<OnCertificateWithdrawnEvent>().Publish(card.Id);
                if (mobility)
                {
                    // Within mobility, the two-second one-factor timer fires inside Next's five
                    // seconds.
                    oneFactor.Next();
                }

                // Both modes are locked by now.
                Assert.True(spine.IsLocked);
                InsertSessionCard(core);

                // Only under mobility does the returning card match and unlock. Under session
                // persistence the session stays locked for the card and the PIN.
                Assert.Equal(mobility, !match.None(3000));
                Assert.Equal(mobility, !unlocked.None(0));
                Assert.Equal(!mobility, spine.IsLocked);
                // Turns the organiser off before the container is disposed.
                core.Resolve<MobilityPersistenceOrganiser>().IsActive = false;
            }
        }

        [Fact]
        public void MobilityStartedAtTheLogInHoldsTheIdleAndOneFactorTimersWhileTheCardIsIn()
        {
            // Both the idle timer and the one-factor timer are two seconds.
            using (var core = new CoreContainer(
                (ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds, "2"),
                (ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, "2")))
            {
                var context = core.Resolve<CertificatesContext>();
                var oneFactor = core.Record<OnOneFactorReverificationMandatoryEvent, object>();
                core.Resolve<IMode>().IsMobilityPersistenceEnabled = true;
                InsertSessionCard(core);
                context.ActiveCertificate = context.CertificatesIdentified[0];

                var spine = core.LogIn();

                // The log-in itself starts mobility.
                Assert.True(core.Resolve<MobilityPersistenceOrganiser>().IsActive);
                // 3.5 seconds pass both timers' two seconds, yet with the card in, neither locks.
                Assert.True(oneFactor.None(3500));
                Assert.False(spine.IsLocked);
                core.Resolve<MobilityPersistenceOrganiser>().IsActive = false;
            }
        }

        [Fact]
        public void ACardInsertedWhileTheSessionIsLockedIsCheckedAgainstTheSessionsCard()
        {
            // Default settings; the session is locked by hand below.
            using (var core = new CoreContainer())
            {
                core.Resolve<CertificatesContext>();
                var mismatch = core.Record<CertificateMismatchEvent, object>();
                var match = core.Record<OnCertificateMatchEvent, object>();
                var spine = core.LogIn();
                // Only a locked session compares a new card with the session's card.
                spine.IsLocked = true;

                // The stand-in card gives no certificate (reading it needs Windows' card store), so
                // it cannot be the session's card.
                InsertCard(core, "Reader 0");

                // Allows up to 20 seconds for the mismatch.
                mismatch.Next(20000);
                Assert.True(match.None(0));
                // A mismatching card leaves the session locked.
                Assert.True(spine.IsLocked);
            }
        }
    }
}
