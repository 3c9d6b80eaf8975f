/*
 * Tests TicketManager by wiring it to a real EventAggregator and recording, in order, every
 * request and logoff event it publishes. Each test sets the manager's Ticket directly or from an
 * event handler, then calls one ticket method and checks the result code, the ticket bytes and the
 * recorded event sequence. xUnit builds a new instance per test, so the aggregator and list start
 * empty each time.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using GARRADEX.NeoCrossCutter;
using GARRADEX.TicketAPI;
using GARRADEX.TicketAPI.Events;
using Xunit;

namespace Security.Tests.TicketAPI
{
    public class TicketManagerTests
    {
        private readonly EventAggregator aggregator = new EventAggregator();
        private readonly TicketManager manager;
        private readonly List<string> published = new List<string>();

        public TicketManagerTests()
        {
            manager = new TicketManager(aggregator, new ManualResetEventWrapper());
            aggregator.GetEvent<OnRequestTicketEvent>().Subscribe(x => Record("request"));
            aggregator.GetEvent<OnLogoffUIEvent>().Subscribe(x => Record("logoffUI"));
            aggregator.GetEvent<OnLogoffEvent>().Subscribe(x => Record("logoff"));
            aggregator.GetEvent<OnLogoffNoKillEvent>().Subscribe(x => Record("logoffNoKill"));
        }

        private void Record(string name)
        {
            // Locked because in some tests the manager runs on a pool thread, so handlers can add
            // entries off the test thread.
            lock (published) published.Add(name);
        }

        private static AuthNTicket Ticket(string text, ResultCode error = ResultCode.Success)
        {
            // ASCII bytes let the tests compare tickets by decoding them back to the same text.
            return new AuthNTicket { Ticket = Encoding.ASCII.GetBytes(text), LastError = error };
        }

        [Fact]
        public void InitializeHandsOutANewInstanceEachCall()
        {
            var first = manager.Initialize();
            // The second manager shares the aggregator, yet its ReturnValue is still larger, so
            // the value keeps growing across instances rather than per manager.
            var second = new TicketManager(aggregator, new ManualResetEventWrapper()).Initialize();

            Assert.Equal(ResultCode.Success, first.ResultCode);
            Assert.True(second.ReturnValue > first.ReturnValue);
        }

        [Fact]
        public void GetTicketReturnsTheStoredTicketWithoutRequestingOne()
        {
            manager.Ticket = Ticket("SSO-1");

            var result = manager.GetTicket(1);
            Assert.Equal(ResultCode.Success, result.ResultCode);
            Assert.Equal("SSO-1", Encoding.ASCII.GetString(result.Ticket));
            Assert.Empty(published);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetTicketAndGetTicketNoAuthPassOnTheTicketsOwnError(bool noAuth)
        {
            manager.Ticket = Ticket("SSO-1", ResultCode.ErrorAuthUserAbort);

            var result = noAuth ? manager.GetTicketNoAuth(1) : manager.GetTicket(1);
            Assert.Equal(ResultCode.ErrorAuthUserAbort, result.ResultCode);
            // Even though bytes were stored, a ticket carrying an error comes back with a null
            // Ticket.
            Assert.Null(result.Ticket);
        }

        [Fact]
        public async Task GetTicketRequestsATicketAndWaitsUntilOneIsSet()
        {
            var requested = new ManualResetEventSlim();
            aggregator.GetEvent<OnRequestTicketEvent>().Subscribe(x => requested.Set());

            var pending = Task.Run(() => manager.GetTicket(3));
            // Waits up to 5 s for the request event, then checks that the call has still not
            // returned 200 ms later, which shows it blocks.
            Assert.True(requested.Wait(5000));
            Assert.NotSame(pending, await Task.WhenAny(pending, Task.Delay(200)));

            // Setting Ticket is what releases the blocked GetTicket call.
            manager.Ticket = Ticket("SSO-2");
            Assert.Same(pending, await Task.WhenAny(pending, Task.Delay(5000)));
            Assert.Equal("SSO-2", Encoding.ASCII.GetString((await pending).Ticket));
            Assert.Equal(new[] { "request" }, published);
        }

        [Fact]
        public void GetTicketReportsNoTicketWhenTheRequestEndsWithNone()
        {
            // The handler clears Ticket in response to the request, so the call ends with no
            // ticket and reports ErrorTicketNotAvailable.
            aggregator.GetEvent<OnRequestTicketEvent>().Subscribe(x => manager.Ticket = null);

            Assert.Equal(ResultCode.ErrorTicketNotAvailable, manager.GetTicket(4).ResultCode);
        }

        [Fact]
        public void GetTicketNoAuthNeverRequestsOrWaits()
        {
            var result = manager.GetTicketNoAuth(5);

            Assert.Equal(ResultCode.ErrorTicketNotAvailable, result.ResultCode);
            Assert.Null(result.Ticket);
            Assert.Empty(published);
        }

        [Fact]
        public void GetNewTicketDropsTheOldTicketLogsOffAndWaitsForANewOne()
        {
            manager.Ticket = Ticket("OLD");
            // The new ticket arrives 100 ms later from another thread, so GetNewTicket must wait
            // for it rather than return the old one.
            aggregator.GetEvent<OnRequestTicketEvent>().Subscribe(x => Task.Run(() => { Thread.Sleep(100); manager.Ticket = Ticket("NEW"); }));

            var result = manager.GetNewTicket(6);
            Assert.Equal("NEW", Encoding.ASCII.GetString(result.Ticket));
            // The old session is logged off (UI first, then without kill) before a new ticket is
            // requested.
            Assert.Equal(new[] { "logoffUI", "logoffNoKill", "request" }, published);
        }

        [Fact]
        public void DestroyTicketLogsOffAndKeepsTheTicket()
        {
            manager.Ticket = Ticket("SSO-3");

            Assert.Equal(ResultCode.Success, manager.DestroyTicket(7).ResultCode);
            Assert.Equal(new[] { "logoffUI", "logoff" }, published);
            // After the logoff, the stored ticket is still readable without authentication.
            Assert.Equal("SSO-3", Encoding.ASCII.GetString(manager.GetTicketNoAuth(7).Ticket));
        }
    }
}
