using System.Threading;
using System.Windows.Forms;
using Core.Presentables;
using GARRADEX.NeoCrossCutter;
using GARRADEX.NeoIdentityAgent;
using GARRADEX.NeoIdentityAgent.Views;
using GARRADEX.SpineClient.Events;
using Xunit;
using static Security.Tests.NeoIdentityAgent.RunningAgent;

namespace Security.Tests.NeoIdentityAgent
{
    [Collection("ConfigReader")]
    public class AgentTests
    {
        /// <summary>
        /// Mono cannot open the card's certificate store, so the agent tries for about 16 seconds
        /// before it goes on without the certificate.
        /// </summary>
        private const int CardReadTimeoutMs = 40000;

        [Fact]
        public void TheAgentStartsWithItsViewsOnTheirThreadsAndShowsTheLoggedOffState()
        {
            using (var agent = new RunningAgent())
            {
                var secondUIThread = Field<Thread>(agent.Bootstrapper, "secondUIThread");
                Assert.True(secondUIThread.IsAlive);
                Assert.Equal("UI Thread 2", secondUIThread.Name);
                WaitUntil(() => Field<object>(Form<CardRemovedForm>(agent.Resolve<ICardRemovedView>()), "presenter") != null
                    && Field<object>(Form<VerificationForm2>(agent.Resolve<IVerificationForm2>()), "presenter") != null, "the second desktop's presenters did not start");
                Assert.False(agent.OnMain(() => Form<MessageForm>(agent.Resolve<IMessageForm>()).InvokeRequired));

                Assert.False(agent.Resolve<INotificationArea>().IsLoggedIn);
                var status = Field<ListView>(Form<StatusForm>(agent.Resolve<IStatusForm>()), "lvStatus");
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

                agent.Card(true);
                WaitUntil(() => pin.IsVisible, "the PIN form did not show", CardReadTimeoutMs);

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

                agent.OnMain(() => Field<ToolStripMenuItem>(tray, "tsmStatus").PerformClick());
                Assert.True(agent.Resolve<IStatusForm>().IsVisible);

                agent.OnMain(() => Field<ToolStripMenuItem>(tray, "tsmExit").PerformClick());
                Assert.True(agent.Ended.Wait(15000), "the agent did not end");
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AMessageEventShowsTheMessageFormWithItsLink(bool withClosingText)
        {
            using (var agent = new RunningAgent())
            {
                const string link = "http://127.0.0.1/unblock";
                if (withClosingText)
                {
                    agent.Events.GetEvent<OnMessageRequiredEvent2>().Publish(new MessageEventArgs2("PIN blocked", becauseMessage: "Your PIN is blocked.", linkAddress: link, linkMessage: "Unblock it here", endMessage: "Then try again."));
                }
                else
                {
                    agent.Events.GetEvent<OnMessageRequiredEvent>().Publish(new MessageEventArgs("PIN blocked", "Your PIN is blocked.", link));
                }

                var form = Form<MessageForm>(agent.Resolve<IMessageForm>());
                var label = Field<LinkLabel>(form, "labelDetail");
                Assert.True(agent.Resolve<IMessageForm>().IsVisible);
                agent.OnMain(() =>
                {
                    var shown = label.Links[0];
                    Assert.Equal(link, shown.LinkData);
                    Assert.Equal(withClosingText ? "Unblock it here" : link, label.Text.Substring(shown.Start, shown.Length));
                });
            }
        }
    }
}
