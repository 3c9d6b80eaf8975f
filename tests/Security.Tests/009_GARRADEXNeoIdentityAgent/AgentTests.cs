/*
 * Tests the whole identity agent running through RunningAgent, one fresh agent per test inside a
 * using block so it is shut down afterwards. The tests drive it in three ways: writing the card
 * state, publishing events on its aggregator, or clicking its controls on the main UI thread. They
 * check form visibility, and read private controls by reflection: Form unwraps the proxied views
 * the container hands out, and Field reads a private member. Control contents are read through
 * OnMain, the thread that owns them. Card changes and log-ins finish asynchronously, so the tests
 * poll with WaitUntil.
 */
using System.Threading;
using System.Windows.Forms;
using Core.Certificates;
using Core.Events;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoIdentityAgent;
using GARRADEX.NeoIdentityAgent.Views;
using GARRADEX.SpineClient.Events;
using Security.Tests.SpineClient;
using Xunit;
using static Security.Tests.NeoIdentityAgent.RunningAgent;

namespace Security.Tests.NeoIdentityAgent
{
    /// <summary>
    /// xUnit runs classes in one collection one after another, so these tests never run alongside
    /// the others in the ConfigReader collection.
    /// </summary>
    [Collection("ConfigReader")]
    public class AgentTests
    {
        /// <summary>
        /// Mono cannot open the card's certificate store, so a read of the card's certificate (at
        /// the log-in, for the session's certificate) goes on for its whole timeout.
        /// </summary>
        private const int CertificateReadTimeoutMs = 60000;

        [Fact]
        public void TheAgentStartsWithItsViewsOnTheirThreadsAndShowsTheLoggedOffState()
        {
            using (var agent = new RunningAgent())
            {
                // The bootstrapper's private second UI thread must be running and carry its
                // expected name.
                var secondUIThread = Field<Thread>(agent.Bootstrapper, "secondUIThread");
                Assert.True(secondUIThread.IsAlive);
                Assert.Equal("UI Thread 2", secondUIThread.Name);
                // The presenters of the forms on the second thread are set only once that thread
                // has started them, so this polls instead of asserting at once.
                WaitUntil(() => Field<object>(Form<CardRemovedForm>(agent.Resolve<ICardRemovedView>()), "presenter") != null
                    && Field<object>(Form<VerificationForm2>(agent.Resolve<IVerificationForm2>()), "presenter") != null, "the second desktop's presenters did not start");
                // InvokeRequired is false when asked from the main UI thread, which shows the
                // message form's handle was made on that thread.
                Assert.False(agent.OnMain(() => Form<MessageForm>(agent.Resolve<IMessageForm>()).InvokeRequired));

                Assert.False(agent.Resolve<INotificationArea>().IsLoggedIn);
                var status = Field<ListView>(Form<StatusForm>(agent.Resolve<IStatusForm>()), "lvStatus");
                // The first row's second column holds the connection state.
                Assert.Equal(UserInterfaceStrings.StatusLoggedOff, agent.OnMain(() => status.Items[0].SubItems[1].Text));
            }
        }

        [Fact]
        public void ACardPutInShowsThePinFormAndTakingItOutHidesIt()
        {
            using (var agent = new RunningAgent())
            {
                var pin = agent.Resolve<IPinForm>();
                Assert.False(pin.IsVisible);

                // Writes "in" to this agent's card-state file; the agent notices it
                // asynchronously, and reading the certificate can take the whole certificate-read
                // timeout.
                agent.Card(true);
                WaitUntil(() => pin.IsVisible, "the PIN form did not show", CertificateReadTimeoutMs);

                // Removal involves no certificate read, so the default timeout is enough.
                agent.Card(false);
                WaitUntil(() => !pin.IsVisible, "the PIN form did not hide");
            }
        }

        [Fact]
        public void TheTraysStatusOpensTheStatusFormAndExitEndsTheProgram()
        {
            using (var agent = new RunningAgent())
            {
                var tray = Form<NotificationArea>(agent.Resolve<INotificationArea>());

                // Clicks run on the main UI thread, which owns the tray's menu.
                agent.OnMain(() => Field<ToolStripMenuItem>(tray, "tsmStatus").PerformClick());
                // Checked with no wait, so the test expects the click's handler to have shown the
                // form before PerformClick returns.
                Assert.True(agent.Resolve<IStatusForm>().IsVisible);

                agent.OnMain(() => Field<ToolStripMenuItem>(tray, "tsmExit").PerformClick());
                // Exit makes Program.Run return; Ended is set only after the bootstrapper is
                // disposed, and RunningAgent's Dispose then only stops the server.
                Assert.True(agent.Ended.Wait(15000), "the agent did not end");
            }
        }

        [Fact]
        public void ARoleChosenAfterALogInWithSeveralRolesLogsInAndTheTrayAndStatusShowIt()
        {
            using (var agent = new RunningAgent())
            {
                // The role list is found before the log-in fills it.
                var roles = Field<ListView>(Form<SelectRoleForm>(agent.Resolve<ISelectRoleForm>()), "lvRoles");

                LogInWithSeveralRoles(agent);
                // The log-in for a user with two roles lists both.
                Assert.Equal(2, agent.OnMain(() => roles.Items.Count));
                agent.OnMain(() =>
                {
                    // Selecting the second row and pressing OK should pick the Receptionist role,
                    // as asserted below.
                    roles.Items[1].Selected = true;
                    Field<Button>(Form<SelectRoleForm>(agent.Resolve<ISelectRoleForm>()), "btnOK").PerformClick();
                });

                // The log-in continues after OK and can read the card's certificate, hence the
                // long timeout.
                WaitUntil(() => agent.Resolve<INotificationArea>().IsLoggedIn, "the tray did not show the log-in", CertificateReadTimeoutMs);
                Assert.Equal("Receptionist", agent.Resolve<ISelectRoleForm>().SelectedRole.Position);
                Assert.False(agent.Resolve<ISelectRoleForm>().IsVisible);
                var status = Field<ListView>(Form<StatusForm>(agent.Resolve<IStatusForm>()), "lvStatus");
                // The status rows are the state, the user's name and the chosen role.
                Assert.Equal(new[] { UserInterfaceStrings.StatusLoggedOn, "MANY, Morgan", "Receptionist" },
                    agent.OnMain(() => new[] { status.Items[0].SubItems[1].Text, status.Items[1].SubItems[1].Text, status.Items[2].SubItems[1].Text }));
            }
        }

        [Fact]
        public void ACardTakenOutWhileLoggedInOutsideNormalModeBringsUpTheCardRemovedPrompt()
        {
            using (var agent = new RunningAgent())
            {
                // The default settings leave the agent outside normal mode, which this test needs
                // for the prompt.
                Assert.False(agent.Resolve<IMode>().IsNormalMode);
                LogInWithSeveralRoles(agent);
                // Sets the role on the Spine connection directly, finishing the log-in without
                // pressing the role form's OK button.
                agent.Spine.Spine.SetRole(agent.Resolve<ISelectRoleForm>().SelectedRole);
                WaitUntil(() => agent.Resolve<INotificationArea>().IsLoggedIn, "not logged in", CertificateReadTimeoutMs);

                agent.Card(false);
                WaitUntil(() => agent.Resolve<ICardRemovedView>().IsVisible, "the card-removed prompt did not show");
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnUnlockShowsTheMobilityOutcomeOnlyInMobilityMode(bool mobility)
        {
            using (var agent = new RunningAgent())
            {
                // The mode must be set before the event is published, because it decides whether
                // the outcome form shows.
                agent.Resolve<IMode>().IsMobilityPersistenceEnabled = mobility;

                // VerificationPresenter2 publishes it after every unlock with the PIN.
                agent.Events.GetEvent<OnMobilityTwoFactorCompleteEvent>().Publish(new OnMobilityReverificationCompleteEventArgs(true));

                // Read right after Publish, so the form is expected to show during the publish
                // itself.
                Assert.Equal(mobility, agent.Resolve<IMobilityReverificationOutcomeForm>().IsVisible);
            }
        }

        [Fact]
        public void AfterALogOutThePinFormsMobilityOptionShowsTheModeAgain()
        {
            using (var agent = new RunningAgent())
            {
                var pin = agent.Resolve<IPinForm>();
                var option = Field<CheckBox>(Form<PinForm>(pin), "chkMobilityPersistence");
                agent.Card(true);
                WaitUntil(() => pin.IsVisible, "the PIN form did not show", CertificateReadTimeoutMs);
                // The check box belongs to the main UI thread, so it is ticked there.
                agent.OnMain(() => option.Checked = true);
                var certificates = agent.Resolve<CertificatesContext>();
                // Makes the card active, as reading its certificate on Windows would.
                certificates.ActiveCertificate = certificates.CertificatesIdentified[0];
                // Mobility on the connection shows that the ticked option reached the log-in.
                Assert.True(agent.Spine.LogIn(StandInSpine.OneRole).Mobility);

                // Logging out should switch mobility mode off; the test polls until it does.
                agent.Spine.Spine.Disconnect(false);
                WaitUntil(() => !agent.Resolve<IMode>().IsMobilityPersistenceEnabled, "the log-out left mobility on");
                agent.Card(false);
                // Waits until the card is gone from the context, so the next insertion counts as a
                // fresh card.
                WaitUntil(() => certificates.CertificatesIdentified.Count == 0, "the card did not go out");
                agent.Card(true);
                WaitUntil(() => pin.IsVisible, "the PIN form did not show again", CertificateReadTimeoutMs);

                // After the log-out, the PIN form's option must start unticked again, and the
                // connection must not be in mobility.
                Assert.False(agent.OnMain(() => option.Checked));
                Assert.False(agent.Spine.Spine.Mobility);
            }
        }

        /// <summary>
        /// The card goes in and the PIN form comes up; the card becomes the active one, as reading
        /// its certificate (on Windows only) makes it. The log-in then runs as the PIN form's
        /// would, against the Spine stand-in, for a user with two roles, and the role form shows.
        /// </summary>
        private static void LogInWithSeveralRoles(RunningAgent agent)
        {
            agent.Card(true);
            WaitUntil(() => agent.Resolve<IPinForm>().IsVisible, "the PIN form did not show", CertificateReadTimeoutMs);
            var certificates = agent.Resolve<CertificatesContext>();
            // The first identified certificate is made active, as a read on Windows would make it.
            certificates.ActiveCertificate = certificates.CertificatesIdentified[0];
            agent.Spine.LogIn(StandInSpine.TwoRoles);
            WaitUntil(() => agent.Resolve<ISelectRoleForm>().IsVisible, "the role form did not show");
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AMessageEventShowsTheMessageFormWithItsLink(bool withClosingText)
        {
            using (var agent = new RunningAgent())
            {
                // The same address is expected as the link's data in both forms of the event.
                const string link = "http://127.0.0.1/unblock";
                if (withClosingText)
                {
                    // The newer event carries its parts by name, including a separate link text.
                    agent.Events.GetEvent<OnMessageRequiredEvent2>().Publish(new MessageEventArgs2("PIN blocked", becauseMessage: "Your PIN is blocked.", linkAddress: link, linkMessage: "Unblock it here", endMessage: "Then try again."));
                }
                else
                {
                    // The older event carries only a title, a message and a link.
                    agent.Events.GetEvent<OnMessageRequiredEvent>().Publish(new MessageEventArgs("PIN blocked", "Your PIN is blocked.", link));
                }

                var form = Form<MessageForm>(agent.Resolve<IMessageForm>());
                var label = Field<LinkLabel>(form, "labelDetail");
                // Visible straight after Publish, with no wait.
                Assert.True(agent.Resolve<IMessageForm>().IsVisible);
                agent.OnMain(() =>
                {
                    var shown = label.Links[0];
                    Assert.Equal(link, shown.LinkData);
                    // With closing text, the link covers only its own text, "Unblock it here";
                    // without it, the link covers the address itself.
                    Assert.Equal(withClosingText ? "Unblock it here" : link, label.Text.Substring(shown.Start, shown.Length));
                });
            }
        }
    }
}
