/*
 * Checks the organiser's reverification timers through a core container built with short timer
 * values. Each test records the events it expects, sets IsActive true to start the timers, waits
 * for the right event or for silence, then sets IsActive false before the container is disposed.
 * The theory checks which request the first expiring timer raises and which flags it leaves set.
 * The facts check that two-factor takes over from one-factor, that a present certificate holds the
 * one-factor timer, and that the advance notice comes and a Windows lock stops everything.
 */
using System.Linq;
using Core.Certificates;
using Core.Events;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoCrossCutter.Events;
using GARRADEX.SpineClient.Events;
using Xunit;

namespace Security.Tests.Core
{
    /// <summary>
    /// Being in the ConfigReader collection makes xUnit run these tests one at a time alongside the
    /// other classes that set ConfigReader's values, so no test sees another's timer settings.
    /// </summary>
    [Collection("ConfigReader")]
    public class MobilityPersistenceOrganiserTests
    {
        [Theory]
        [InlineData(ConfigurationKeys.MobilityPersistence_TimeAllowedIdle_InSeconds, false, true)]
        [InlineData(ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, false, false)]
        [InlineData(ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds, true, false)]
        public void ActiveMobilityAsksForReverificationWhenItsFirstTimerRunsOut(ConfigurationKeys timer, bool twoFactor, bool idle)
        {
            // Only the timer under test is set, to 2, so it runs out first; the idle row still
            // expects the one-factor request, with IsIdle set as well.
            using (var core = new CoreContainer((timer, "2")))
            {
                var oneFactor = core.Record<OnOneFactorReverificationMandatoryEvent, object>();
                var twoFactorRequests = core.Record<OnTwoFactorReverificationMandatoryEvent, object>();
                var announcements = core.Record<OnReverificationTimeUpdateEvent, TimerUpdateEventArgs>();
                var organiser = core.Resolve<MobilityPersistenceOrganiser>();

                organiser.IsActive = true;

                var first = announcements.Next();
                // The remaining-seconds field is picked to match the configured timer. For
                // example, with the two-factor timer set to 2, TwoFactorSecondsRemaining must be 2
                // or less, so the first announcement already reflects the short value.
                Assert.InRange(twoFactor ? first.TwoFactorSecondsRemaining : idle ? first.IdleSecondsRemaining : first.OneFactorSecondsRemaining, int.MinValue, 2);
                (twoFactor ? twoFactorRequests : oneFactor).Next();
                // The other kind of request must stay unrecorded for a further 1500, so one timer
                // running out raises one kind only.
                Assert.True((twoFactor ? oneFactor : twoFactorRequests).None(1500));
                Assert.Equal(twoFactor, organiser.IsTwoFactorReverificationRequired);
                Assert.Equal(!twoFactor, organiser.IsIdleOrOneFactorReverificationRequired);
                Assert.Equal(idle, organiser.IsIdle);
                // Turning the organiser off here stops its timers before the container goes away.
                organiser.IsActive = false;
            }
        }

        [Fact]
        public void OneFactorReverificationGoesStraightToTwoFactorWhenTwoFactorIsDueBeforeItCouldBeShown()
        {
            // The one-factor timer runs out at 2, long before two-factor at 100, but with these
            // conversion and show windows the test expects the two-factor request in its place.
            using (var core = new CoreContainer(
                (ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, "2"),
                (ConfigurationKeys.MobilityPersistence_TimeAllowedTillTwoFactorReverify_InSeconds, "100"),
                (ConfigurationKeys.MobilityPersistence_TimeBeforeTwoFactorIsDueToConvertOneFactor_InSeconds, "90"),
                (ConfigurationKeys.MobilityPersistence_TimeToShowOneFactorReverification_InSeconds, "60")))
            {
                var oneFactor = core.Record<OnOneFactorReverificationMandatoryEvent, object>();
                var twoFactor = core.Record<OnTwoFactorReverificationMandatoryEvent, object>();
                var organiser = core.Resolve<MobilityPersistenceOrganiser>();

                organiser.IsActive = true;

                twoFactor.Next();
                // A wait of 0 is enough here, because the two-factor request has already arrived
                // and no one-factor request may come before it.
                Assert.True(oneFactor.None(0));
                organiser.IsActive = false;
            }
        }

        [Fact]
        public void TheCardInTheReaderHoldsTheOneFactorTimerAndTakingItOutRestartsIt()
        {
            using (var core = new CoreContainer((ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, "2")))
            {
                var oneFactor = core.Record<OnOneFactorReverificationMandatoryEvent, object>();
                var organiser = core.Resolve<MobilityPersistenceOrganiser>();
                organiser.IsActive = true;

                // Publishing true (a certificate is present) holds the 2-second one-factor timer,
                // so nothing may arrive over a 3500 wait.
                core.Events.GetEvent<ActiveCertificateChangedEvent>().Publish(true);
                Assert.True(oneFactor.None(3500));

                // Publishing false restarts the timer, so the one-factor request then follows.
                core.Events.GetEvent<ActiveCertificateChangedEvent>().Publish(false);
                oneFactor.Next();
                organiser.IsActive = false;
            }
        }

        [Fact]
        public void AdvanceNoticeTellsTheUserHowLongIsLeftAndWindowsLockStopsTheTimers()
        {
            // With one-factor due at 4 and advance notice at 3, the notice comes shortly after
            // activation.
            using (var core = new CoreContainer(
                (ConfigurationKeys.MobilityPersistence_TimeAllowedTillOneFactorReverify_InSeconds, "4"),
                (ConfigurationKeys.MobilityPersistence_AdvanceNotifyTimeForOneFactorReverification_InSeconds, "3")))
            {
                var notices = core.Record<OnNotificationEvent, string>();
                var oneFactor = core.Record<OnOneFactorReverificationMandatoryEvent, object>();
                var organiser = core.Resolve<MobilityPersistenceOrganiser>();
                organiser.IsActive = true;

                var notice = notices.Next();
                // Any of 3, 2 or 1 seconds is accepted, because the tick on which the notice is
                // formatted depends on timing.
                Assert.Contains(notice, new[] { 3, 2, 1 }.Select(seconds => string.Format(UserInterfaceStrings.MobilityOneFactorNotification, seconds)));

                // The lock alone turns the organiser off, and no request may come within 4000,
                // which is longer than the 4 configured.
                core.Events.GetEvent<OnWindowsLockedEvent>().Publish(null);
                Assert.False(organiser.IsActive);
                Assert.True(oneFactor.None(4000));
            }
        }
    }
}
