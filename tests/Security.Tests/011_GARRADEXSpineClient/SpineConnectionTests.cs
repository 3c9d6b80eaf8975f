/*
 * Tests SpineConnection against the loopback server that StandInSpine starts, where the uid in the
 * signed certificate picks the user: one role, two roles or none. Each test records events through
 * the container's event aggregator before acting, because payloads are added on the publisher's
 * thread. It then drives log-in, role choice, log-out, locking or the session timer, and waits
 * with StandInSpine.Next, which fails the test after its timeout. Disposing the StandInSpine
 * disconnects and stops the server. The last test parses response strings directly and needs no
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using GARRADEX.NeoCrossCutter;
using GARRADEX.SpineClient;
using GARRADEX.SpineClient.Events;
using GARRADEX.TicketAPI;
using GARRADEX.TicketAPI.Events;
using Unity;
using Xunit;

namespace Security.Tests.SpineClient
{
    /// <summary>
    /// Every StandInSpine listens on the same port and sets ActivatePOSTURL through ConfigReader,
    /// so this collection keeps the tests from running in parallel.
    /// </summary>
    [Collection("ConfigReader")]
    public class SpineConnectionTests
    {
        [Fact]
        public void ALogInWithOneRoleEndsLoggedInInThatRoleWithTheTicketSet()
        {
            using (var spine = new StandInSpine())
            {
                // The subscription is made before LogIn, which publishes the event while it runs;
                // subscribing later would miss it.
                var loggedIn = spine.Record<OnLoggedIntoSpineEvent, object>();

                var connection = spine.LogIn(StandInSpine.OneRole);

                // Waits up to the default 5000 ms for the logged-in event.
                StandInSpine.Next(loggedIn);
                Assert.True(connection.IsLoggedIn);
                // The role id, organisation and CN all come from the server's users file entry for
                // the OneRole uid.
                Assert.Equal("R1001", connection.CurrentUserRole.Id);
                Assert.Equal("Stand-in Health Trust", connection.CurrentUserRole.Organisation);
                Assert.Equal("ONE, Rowan", connection.ValidationResponse.Cn);
                Assert.True(connection.ValidationResponse.ExpiryTime > connection.ValidationResponse.LogonTime);

                // TicketManager is registered as a container singleton, so this is the same ticket
                // server the connection wrote to.
                var ticket = spine.Container.Resolve<ITicketServer>().GetTicketNoAuth(1);
                Assert.Equal(ResultCode.Success, ticket.ResultCode);
                // The ticket bytes are decoded with Encoding.Default to compare them with the
                // SsoTicket string.
                Assert.Equal(connection.ValidationResponse.SsoTicket, Encoding.Default.GetString(ticket.Ticket));
            }
        }

        [Fact]
        public void ALogInWithSeveralRolesAsksForOneAndSetRoleCompletesIt()
        {
            using (var spine = new StandInSpine())
            {
                var asked = spine.Record<OnRoleSelectionRequiredEvent, IEnumerable<IJobRole>>();
                var loggedIn = spine.Record<OnLoggedIntoSpineEvent, object>();

                var connection = spine.LogIn(StandInSpine.TwoRoles);

                // ToArray keeps the same role instances, so the one passed to SetRole can be
                // checked with Assert.Same.
                var roles = StandInSpine.Next(asked).ToArray();
                Assert.Equal(new[] { "R2001", "R2002" }, roles.Select(r => r.Id));
                Assert.Equal("Receptionist", roles[1].Position);
                // The connection is not logged in until a role is chosen.
                Assert.False(connection.IsLoggedIn);

                connection.SetRole(roles[1]);

                StandInSpine.Next(loggedIn);
                Assert.True(connection.IsLoggedIn);
                // The connection keeps the exact role object it was given, not a copy.
                Assert.Same(roles[1], connection.CurrentUserRole);
            }
        }

        [Fact]
        public void ALogInWithNoRolesReportsIt()
        {
            using (var spine = new StandInSpine())
            {
                var noRoles = spine.Record<OnNoRolesAvailableErrorEvent, string>();
                var loggedIn = spine.Record<OnLoggedIntoSpineEvent, object>();

                var connection = spine.LogIn(StandInSpine.NoRole);

                // The payload is the NoRolesAssigned text, and no logged-in event follows.
                Assert.Equal(UserInterfaceStrings.NoRolesAssigned, StandInSpine.Next(noRoles));
                Assert.Null(connection.CurrentUserRole);
                Assert.Equal(0, loggedIn.Count);
            }
        }

        [Theory]
        [InlineData("Disconnect")]
        [InlineData("TicketApiLogoff")]
        [InlineData("TicketApiLogoffNoKill")]
        public void LoggingOutEndsTheSessionAndClearsTheTicket(string how)
        {
            using (var spine = new StandInSpine())
            {
                var loggedOut = spine.Record<OnLoggedOutOfSpineEvent, string>();
                var connection = spine.LogIn(StandInSpine.OneRole);

                // The three rows end the session through the connection itself or through either
                // ticket API log-off event, each published with a null payload.
                if (how == "Disconnect")
                {
                    connection.Disconnect(false);
                }
                else if (how == "TicketApiLogoff")
                {
                    spine.Events.GetEvent<OnLogoffEvent>().Publish(null);
                }
                else
                {
                    spine.Events.GetEvent<OnLogoffNoKillEvent>().Publish(null);
                }

                // The logged-out payload is the CN the log-in reported.
                Assert.Equal("ONE, Rowan", StandInSpine.Next(loggedOut));
                Assert.False(connection.IsLoggedIn);
                Assert.Null(connection.ValidationResponse);
                // Once logged out, the ticket server answers ErrorTicketNotAvailable.
                Assert.Equal(ResultCode.ErrorTicketNotAvailable, spine.Container.Resolve<ITicketServer>().GetTicketNoAuth(1).ResultCode);

                // Nothing is left to log out of.
                connection.Disconnect(false);
                // Next took the one log-out event, so a count of 0 means the second Disconnect
                // published nothing.
                Assert.Equal(0, loggedOut.Count);
            }
        }

        [Fact]
        public void ALogInCancelledOnThePinFormEndsInAnError()
        {
            using (var spine = new StandInSpine())
            {
                var connection = spine.Spine;
                connection.RequestChallenge();

                // PinPresenter.OnCancelled while the log-in is under way.
                connection.Disconnect(true);

                // After a cancelled log-in, SignWith's SignChallenge throws instead of signing.
                Assert.Throws<InvalidOperationException>(() => spine.SignWith(StandInSpine.OneRole));
                Assert.False(connection.IsLoggedIn);
            }
        }

        [Fact]
        public void ARefusedRoleLeavesNoTicketAndNoSessionBehind()
        {
            // The stand-in refuses to set a role in a session that has expired.
            using (var spine = new StandInSpine(sessionSeconds: 0))
            {
                var loggedOut = spine.Record<OnLoggedOutOfSpineEvent, string>();

                // A session length of 0 makes the log-in throw partway through.
                Assert.Throws<InvalidOperationException>(() => spine.LogIn(StandInSpine.OneRole));

                // The failure still ends in a log-out event with the user's CN, and no ticket is
                // left set.
                Assert.Equal("ONE, Rowan", StandInSpine.Next(loggedOut));
                Assert.Null(spine.Container.Resolve<ITicketServer>().Ticket);
            }
        }

        [Fact]
        public void AValidationTheServerRefusesReachesTheCallerAsAnError()
        {
            using (var spine = new StandInSpine())
            {
                var refused = spine.Record<OnUpdateRequiredEvent, OnUpdateDetails>();
                var connection = spine.Spine;
                connection.RequestChallenge();
                // A uid outside the three constants, which the server refuses at validation.
                spine.SignWith("100000000099");

                // The refusal reaches AuthenticateChallenge's caller as an
                // InvalidOperationException whose message is the server's error message.
                var error = Assert.Throws<InvalidOperationException>(() => connection.AuthenticateChallenge());

                var details = StandInSpine.Next(refused);
                // The update-required event carries the validate response with the server's error
                // code.
                Assert.Equal("USER", details.ValidateResponse.ErrorCode);
                Assert.Equal(details.ValidateResponse.ErrorMessage, error.Message);
                Assert.False(connection.IsLoggedIn);
                Assert.Null(spine.Container.Resolve<ITicketServer>().Ticket);
            }
        }

        [Fact]
        public void AnUnreachableServerAndARefusedRoleReachTheCallerAsErrors()
        {
            using (var spine = new StandInSpine())
            {
                var connection = spine.LogIn(StandInSpine.TwoRoles);
                // This role id belongs to the one-role user, not to the two-role user who is
                // logged in, so SetRole refuses it.
                var notHers = new GARRADEX.SpineClient.Structures.JobRole { Id = "R1001" };
                Assert.Throws<InvalidOperationException>(() => connection.SetRole(notHers));
                Assert.False(connection.IsLoggedIn);

                // With the server stopped, the next request fails with WebException.
                spine.StopServer();
                Assert.Throws<WebException>(() => connection.RequestChallenge());
            }
        }

        /// <summary>
        /// Only the uid that locked the session may unlock it; the other uid's card must fail.
        /// </summary>
        [Theory]
        [InlineData(StandInSpine.OneRole, true)]
        [InlineData(StandInSpine.TwoRoles, false)]
        public void ALockedSessionUnlocksOnlyWithTheSameUsersCard(string uid, bool unlocks)
        {
            using (var spine = new StandInSpine())
            {
                var locked = spine.Record<OnSpineSessionLockedEvent, object>();
                var unlocked = spine.Record<OnSpineSessionUnlockedEvent, object>();
                var failedAttempt = spine.Record<OnIncrementLogoffCounterRequestEvent, object>();
                var connection = spine.LogIn(StandInSpine.OneRole);

                connection.LockSession();
                StandInSpine.Next(locked);
                Assert.True(connection.IsLocked);

                // As VerificationPresenter2 runs it: no RequestChallenge before signing.
                spine.SignWith(uid);
                if (unlocks)
                {
                    connection.UnlockSession();
                    StandInSpine.Next(unlocked);
                }
                else
                {
                    Assert.Throws<InvalidOperationException>(() => connection.UnlockSession());
                    // A failed unlock publishes a request to increment the log-off counter and
                    // leaves the session locked.
                    StandInSpine.Next(failedAttempt);
                }

                Assert.Equal(!unlocks, connection.IsLocked);
                // In both cases the user stays logged in.
                Assert.True(connection.IsLoggedIn);
            }
        }

        [Fact]
        public void WindowsLockingOutsideNormalModeLeavesTheSessionLockedWithoutAskingTheUser()
        {
            using (var spine = new StandInSpine())
            {
                var locked = spine.Record<OnSpineSessionLockedEvent, object>();
                var connection = spine.LogIn(StandInSpine.OneRole);
                // IMode is a container singleton, so setting the flag here changes what the
                // connection sees.
                spine.Container.Resolve<IMode>().IsMobilityPersistenceEnabled = true;

                connection.HandleWindowsLocking();

                Assert.True(connection.IsLocked);
                Assert.True(connection.IsLoggedIn);
                // The session is locked quietly, and no session-locked event is published.
                Assert.Equal(0, locked.Count);
            }
        }

        [Fact]
        public void TheSessionTimerTicksWhileLoggedInAndReportsTheSessionsExpiry()
        {
            // With a 3-second session, a tick must arrive within 3000 ms and the expiry event
            // within 6000 ms.
            using (var spine = new StandInSpine(sessionSeconds: 3))
            {
                var ticks = spine.Record<OnSessionTimerElapsedEvent, object>();
                var expired = spine.Record<OnSpineSessionExpiredEvent, object>();

                spine.LogIn(StandInSpine.OneRole);

                StandInSpine.Next(ticks, 3000);
                StandInSpine.Next(expired, 6000);
            }
        }

        [Fact]
        public void TheResponsesReadTheirFields()
        {
            // Fields are split on both "&" and line breaks, and values are URL-decoded, so
            // "a%2Bb%3D" reads as "a+b=".
            var activate = new ActivateResponse("challenge=c1&signature=a%2Bb%3D\r\nreply_url=http%3A%2F%2Fh%2Fv\r\nlog_session_id=x");
            Assert.Equal("c1", activate.Challenge);
            Assert.Equal("a+b=", activate.Signature);
            Assert.Equal("http://h/v", activate.ReplyUrl);

            // Each role value splits on "|" (encoded as %7C) into id, value, organisation code,
            // organisation, position, staff group and staff sub-group.
            var validate = new ValidateResponse(string.Join("\n",
                "cn=SMITH%2C%20Jo", "uid=9", "sso_ticket=t1", "logon_time=2026-01-02T03%3A04%3A05Z", "expiry_time=2026-01-02T11%3A04%3A05Z",
                "post_auth_state=must_update", "post_auth_message=Update%20now", "role=R1%7CV1%7CC1%7COrg%20One%7CPos%201%7CSG%7CSSG", "role=R2"));
            Assert.Equal("SMITH, Jo", validate.Cn);
            // The expiry time is read as UTC.
            Assert.Equal(new DateTime(2026, 1, 2, 11, 4, 5, DateTimeKind.Utc), validate.ExpiryTime);
            Assert.Equal(ValidateResponse.PostAuthState.MUST_UPDATE, validate.PostAuthStateValue);
            Assert.Equal("Update now", validate.PostAuthMessage);
            Assert.Equal(new[] { "R1", "R2" }, validate.Roles.Select(r => r.Id));
            Assert.Equal(new[] { "V1", "C1", "Org One", "Pos 1", "SG", "SSG" },
                new[] { validate.Roles[0].Value, validate.Roles[0].OrganisationCode, validate.Roles[0].Organisation, validate.Roles[0].Position, validate.Roles[0].StaffGroup, validate.Roles[0].StaffSubGroup });
            // A role given as an id alone gets empty strings for its other fields.
            Assert.Equal(string.Empty, validate.Roles[1].Position);
            Assert.Null(validate.ErrorCode);

            var refused = new ValidateResponse("error_code=E1&error_message=No&post_auth_state=later");
            Assert.Equal("E1", refused.ErrorCode);
            // An unrecognised post-auth state reads as NONE. With no roles the list is empty, not
            // null.
            Assert.Equal(ValidateResponse.PostAuthState.NONE, refused.PostAuthStateValue);
            Assert.Empty(refused.Roles);

            // SetRoleResponse reads the tags wherever they sit, and the HTML element's content
            // keeps its newlines.
            var role = new SetRoleResponse("<X><STATUS>OK</STATUS><LAUNCH_URI>app://go</LAUNCH_URI><HTML>\n<b>hi</b>\n</HTML></X>");
            Assert.Equal("OK", role.Status);
            Assert.Equal("app://go", role.LaunchUri);
            Assert.Equal("\n<b>hi</b>\n", role.Html);
            // A missing LAUNCH_URI tag gives null, and no wrapping element is required.
            Assert.Null(new SetRoleResponse("<STATUS>OK</STATUS>").LaunchUri);
        }
    }
}
