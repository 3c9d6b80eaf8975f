/*
 * The client side of the national sign-in session. A log-in asks the server for a challenge
 * (ActivateRequest to the ActivatePOSTURL setting), signs it with the card, sends the signature to
 * the reply URL that came with the challenge (ValidateRequest) and reads the session from the
 * ValidateResponse. The session's ticket goes to the ticket server for local programs, and the
 * user's roles decide the rest: one is set at once, several are offered for selection, none is
 * reported. Set role and logout go to the ActivatePOSTURL setting as well. While logged in, a
 * one-second timer reports the session timer and the session's expiry.
 */
namespace GARRADEX.SpineClient
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;

    using GARRADEX.NeoCrossCutter;
    using GARRADEX.NeoCrossCutter.Threading;
    using GARRADEX.SpineClient.Events;
    using GARRADEX.TicketAPI;
    using GARRADEX.TicketAPI.Events;

    using NLog;

    /// <summary>
    /// Holds one session at a time. protectedTicket marks that a session exists:
    /// AuthenticateChallenge sets it and only Disconnect clears it, and RequestChallenge,
    /// SignChallenge and Disconnect all branch on it.
    /// </summary>
    public class SpineConnection : ISpineConnection, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IEventAggregator eventAggregator;
        private readonly ITicketServer ticketServer;
        private readonly IWebRequestResponse webRequestResponse;
        private readonly ISetRoleRequestFactory setRoleRequestFactory;
        private readonly IChallengeSigner challengeSigner;
        private readonly IMode mode;
        /// <summary>
        /// Started by LogIn and stopped by Disconnect or on expiry; its ticks run
        /// OnSessionTimerTick.
        /// </summary>
        private readonly IScheduler sessionTimer;
        /// <summary>
        /// Guards the session fields that AuthenticateChallenge, LogIn and Disconnect change
        /// together, so Disconnect's snapshot of ticket, Cn and Uid comes from one state.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Sent with every activate, validate and logout request; it is renewed only when no ticket
        /// is held.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// The current challenge, its Signature and its reply URL. Validate consumes it, so each
        /// challenge is validated at most once.
        /// </summary>
        private ActivateResponse activateResponse;
        private X509Certificate2 certificate;
        /// <summary>
        /// The certificate's subject simple name. It is sent in ValidateRequest and used at logout
        /// when there is no validation response.
        /// </summary>
        private string uid;
        /// <summary>
        /// The card's signature over activateResponse's challenge. It is cleared whenever that
        /// challenge is replaced or consumed, so it never pairs with another challenge.
        /// </summary>
        private string signedData;
        /// <summary>
        /// The SSO ticket encrypted with DPAPI for the current Windows user; it is sent in set-role
        /// and logout requests.
        /// </summary>
        private byte[] protectedTicket;
        /// <summary>
        /// Counts Disconnect calls. RequestChallenge and AuthenticateChallenge read it before their
        /// server call and compare after. For example, a read of 3 followed by a Disconnect that
        /// makes it 4 means the result is dropped.
        /// </summary>
        private int disconnects;
        private bool disposed;

        public SpineConnection(IEventAggregator eventAggregator, ITicketServer ticketServer, IWebRequestResponse webRequestResponse,
            ISetRoleRequestFactory setRoleRequestFactory, IChallengeSigner challengeSigner, IMode mode, IScheduler sessionTimer)
        {
            this.eventAggregator = eventAggregator;
            this.ticketServer = ticketServer;
            this.webRequestResponse = webRequestResponse;
            this.setRoleRequestFactory = setRoleRequestFactory;
            this.challengeSigner = challengeSigner;
            this.mode = mode;
            this.sessionTimer = sessionTimer;
            // Registered once here, so every tick from the first LogIn on reaches
            // OnSessionTimerTick.
            this.sessionTimer.OnTrigger(this.OnSessionTimerTick);

            // A local program that destroys its ticket through the ticket API ends the session.
            this.eventAggregator.GetEvent<OnLogoffEvent>().Subscribe(x => this.Disconnect(true));
            // Ends the session the same way as OnLogoffEvent, but leaves the configured processes
            // running.
            this.eventAggregator.GetEvent<OnLogoffNoKillEvent>().Subscribe(x => this.Disconnect(false));
        }

        /// <summary>
        /// Set only by LogIn and cleared by Disconnect; a MUST_UPDATE log-in leaves it false.
        /// </summary>
        public bool IsLoggedIn { get; private set; }

        /// <summary>
        /// Set by LockSession and HandleWindowsLocking; cleared by UnlockSession, LogIn and
        /// Disconnect.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Sent as "1" or "0" in each ValidateRequest.
        /// </summary>
        public bool Mobility { get; set; }

        /// <summary>
        /// Sent as the ssbMode "1" or "0" when a role is set.
        /// </summary>
        public bool TrainingMode { get; set; }

        /// <summary>
        /// Reader name and PIN are passed to the challenge signer at each SignChallenge.
        /// </summary>
        public string Readername { get; set; }

        public SecureString Securepin { get; set; }

        /// <summary>
        /// Set only after the server accepts a role; it is null after a new authentication, a
        /// log-in without a role, or Disconnect.
        /// </summary>
        public IJobRole CurrentUserRole { get; private set; }

        /// <summary>
        /// The log-in's response; an unlock only compares against it and never replaces it.
        /// </summary>
        public ValidateResponse ValidationResponse { get; private set; }

        /// <summary>
        /// Read from configuration at each use. Activate, set-role and logout requests go here;
        /// validation goes to the challenge's reply URL.
        /// </summary>
        private static string ServerUrl
        {
            get { return ConfigReader.Instance.GetString(ConfigurationKeys.ActivatePOSTURL); }
        }

        public void RequestChallenge()
        {
            Logger.Debug("SpineConnection - RequestChallenge");

            // A new log-in gets a new log session; an unlock stays in the session it unlocks.
            if (this.protectedTicket == null)
            {
                this.sessionId = Guid.NewGuid().ToString();
            }

            // Read before the post, so a Disconnect during the post shows as a changed count
            // below.
            var disconnects = this.disconnects;
            var request = new ActivateRequest(this.sessionId);
            // The server must answer with both a challenge and a reply URL; if either is missing,
            // the log-in fails with the generic authentication error.
            var response = new ActivateResponse(this.webRequestResponse.Post(ServerUrl, request.Request));

            // A Disconnect while the request was out ends the log-in it was for.
            if (string.IsNullOrEmpty(response.Challenge) || string.IsNullOrEmpty(response.ReplyUrl) || disconnects != this.disconnects)
            {
                throw new InvalidOperationException(UserInterfaceStrings.AuthenticationError);
            }

            this.activateResponse = response;
            // A new challenge voids any signature made over an earlier one.
            this.signedData = null;
        }

        public void SetCertificate(X509Certificate2 certificate)
        {
            this.certificate = certificate;
            // The subject's simple name becomes the uid sent for validation; a null certificate
            // throws here.
            this.uid = certificate.GetNameInfo(X509NameType.SimpleName, false);
        }

        public void SignChallenge()
        {
            Logger.Debug("SpineConnection - SignChallenge");

            // A challenge is used once; an unlock signs a fresh one, a log-in only the one it asked for (none after a Disconnect).
            if (this.activateResponse == null && this.protectedTicket == null)
            {
                throw new InvalidOperationException(UserInterfaceStrings.AuthenticationError);
            }

            // Only reached with a ticket: an unlock, after Validate consumed the log-in challenge,
            // fetches a new one here. Signing twice during a log-in re-signs the same challenge.
            if (this.activateResponse == null)
            {
                this.RequestChallenge();
            }

            // If the signer throws, for example on a blocked PIN, signedData is left as it was.
            this.signedData = this.challengeSigner.Sign(this.activateResponse.Challenge, this.certificate, this.Readername, this.Securepin);
        }

        public void AuthenticateChallenge()
        {
            Logger.Debug("SpineConnection - AuthenticateChallenge");

            var disconnects = this.disconnects;
            // Validate throws on any failure before the session state changes, and it consumes the
            // challenge either way.
            var response = this.Validate();

            // The ticket is stored before the disconnect check, so that Disconnect(true) below has
            // a ticket and logs out the server session just opened. A Disconnect during Validate
            // found no ticket and returned early.
            lock (this.lockObject)
            {
                this.ValidationResponse = response;
                this.CurrentUserRole = null;
                // A null SsoTicket becomes empty bytes; the CurrentUser scope means only this
                // Windows user can decrypt it.
                this.protectedTicket = ProtectedData.Protect(Encoding.Default.GetBytes(response.SsoTicket ?? string.Empty), null, DataProtectionScope.CurrentUser);
            }

            // A Disconnect while validating ends the log-in and the session the server opened for it.
            if (disconnects != this.disconnects)
            {
                this.Disconnect(true);
                throw new InvalidOperationException(UserInterfaceStrings.AuthenticationError);
            }

            // Local programs get the unencrypted ticket and its expiry, even for a MUST_UPDATE
            // response.
            this.ticketServer.Ticket = new AuthNTicket
            {
                Ticket = Encoding.Default.GetBytes(response.SsoTicket ?? string.Empty),
                LastError = ResultCode.Success,
                ExpiryTime = response.ExpiryTime
            };

            // A client that must be updated is not logged in; the update prompt ends the session.
            if (response.PostAuthStateValue == ValidateResponse.PostAuthState.MUST_UPDATE)
            {
                this.eventAggregator.GetEvent<OnUpdateRequiredEvent>().Publish(new OnUpdateDetails(response, true));
                return;
            }

            // A post-log-in message is only reported; the role handling below still runs.
            if (!string.IsNullOrEmpty(response.PostAuthMessage))
            {
                this.eventAggregator.GetEvent<OnUpdateRequiredEvent>().Publish(new OnUpdateDetails(response, false));
            }

            // A single role is set without asking; SetRole then calls LogIn(true), so the
            // logged-in event comes from there.
            if (response.Roles.Count == 1)
            {
                this.SetRole(response.Roles[0]);
            }
            else if (response.Roles.Count > 1)
            {
                // With several roles nothing is logged in yet; a later SetRole call with the
                // chosen role completes the log-in.
                this.eventAggregator.GetEvent<OnRoleSelectionRequiredEvent>().Publish(response.Roles);
            }
            else if (ConfigReader.Instance.GetBool(ConfigurationKeys.NoRolesLogoff))
            {
                // Logged in, so that the log-off that follows the report ends the session.
                this.LogIn(false);
                this.eventAggregator.GetEvent<OnNoRolesAvailableErrorEvent>().Publish(UserInterfaceStrings.NoRolesAssigned);
            }
            else
            {
                // No roles and no forced log-off: the session stays open with CurrentUserRole
                // null.
                this.LogIn(true);
            }
        }

        public void SetRole(IJobRole role)
        {
            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "SpineConnection - SetRole {0}", role.Id));

            // The request carries the launch path setting, the encrypted ticket and the role id;
            // it is posted to ServerUrl, not to that path.
            var request = this.setRoleRequestFactory.Create(
                ConfigReader.Instance.GetString(ConfigurationKeys.LaunchURIPathDefault),
                this.protectedTicket,
                role.Id,
                this.TrainingMode ? "1" : "0");
            var response = new SetRoleResponse(this.webRequestResponse.Post(ServerUrl, request.Request));

            // Any status other than OK, compared without case, ends the whole session, not just
            // the role choice, and the exception carries the status.
            if (!string.Equals(response.Status, "OK", StringComparison.OrdinalIgnoreCase))
            {
                this.Disconnect(true);
                throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The role was not set: {0}", response.Status));
            }

            // The role is recorded only after the server accepts it.
            this.CurrentUserRole = role;
            this.LogIn(true);
        }

        public void LockSession()
        {
            Logger.Debug("SpineConnection - LockSession");

            // Only local state and an event change; the server is not told of the lock.
            this.IsLocked = true;
            this.eventAggregator.GetEvent<OnSpineSessionLockedEvent>().Publish(null);
        }

        public void UnlockSession()
        {
            Logger.Debug("SpineConnection - UnlockSession");

            try
            {
                // Needs a prior SignChallenge with the card now presented. Another user's card can
                // validate and still fail the Uid check below.
                var response = this.Validate();

                if (this.ValidationResponse == null || response.Uid != this.ValidationResponse.Uid)
                {
                    throw new InvalidOperationException(UserInterfaceStrings.VerificationIncorrectCardInsertedErrorMessage);
                }
            }
            catch (Exception)
            {
                // Every failure, from validation or from the Uid check, is counted and then
                // rethrown with its original stack.
                this.eventAggregator.GetEvent<OnIncrementLogoffCounterRequestEvent>().Publish(null);
                throw;
            }

            this.IsLocked = false;
            this.eventAggregator.GetEvent<OnSpineSessionUnlockedEvent>().Publish(null);
        }

        public void HandleWindowsLocking()
        {
            // In normal mode the session stays open until the locked-state timer logs off; with
            // session or mobility persistence it waits, locked, for the user to verify again.
            if (!this.mode.IsNormalMode)
            {
                this.IsLocked = true;
            }
        }

        public void Disconnect(bool killProcesses)
        {
            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "SpineConnection - Disconnect({0})", killProcesses));

            byte[] ticket;
            string userName;
            string sessionUid;

            // What the logout needs is read and the session cleared in one locked step, so a
            // second Disconnect finds no ticket and sends nothing.
            lock (this.lockObject)
            {
                ticket = this.protectedTicket;
                userName = this.ValidationResponse != null ? this.ValidationResponse.Cn : null;
                // Falls back to the certificate uid when validation never completed.
                sessionUid = this.ValidationResponse != null ? this.ValidationResponse.Uid : this.uid;

                // The higher count makes any RequestChallenge or AuthenticateChallenge in flight
                // fail when it returns.
                this.disconnects++;
                this.sessionTimer.Stop();
                this.protectedTicket = null;
                this.activateResponse = null;
                this.signedData = null;
                this.IsLoggedIn = false;
                this.IsLocked = false;
                this.CurrentUserRole = null;
                this.ValidationResponse = null;
            }

            // The ticket server is cleared even when no session existed.
            this.ticketServer.Ticket = null;

            // No ticket means no server session: no logout request, no process kill and no
            // logged-out event.
            if (ticket == null)
            {
                return;
            }

            // A failed logout post is only logged; the process kill and the event still follow.
            try
            {
                var request = new LogoutRequest(this.sessionId, ticket, sessionUid);
                new LogoutResponse(this.webRequestResponse.Post(ServerUrl, request.Request));
            }
            catch (Exception e)
            {
                Logger.Warn(e, "SpineConnection - the logout request failed");
            }

            if (killProcesses)
            {
                KillProcesses();
            }

            // Subscribers receive the logged-out user's Cn.
            this.eventAggregator.GetEvent<OnLoggedOutOfSpineEvent>().Publish(userName);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The timer is disposed on the explicit Dispose path, and only once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed && disposing)
            {
                this.sessionTimer.Dispose();
            }

            this.disposed = true;
        }

        private static void KillProcesses()
        {
            // The setting lists process names separated by ';' or ','. For example, "winword.exe;
            // excel" yields winword and excel.
            foreach (var name in ConfigReader.Instance.GetString(ConfigurationKeys.ProcessesToKill).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var processName = name.Trim();
                // GetProcessesByName takes names without the extension, so a trailing .exe is cut.
                if (processName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                {
                    processName = processName.Substring(0, processName.Length - 4);
                }

                foreach (var process in Process.GetProcessesByName(processName))
                {
                    // A process that cannot be ended is logged, and the rest are still tried.
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception e)
                    {
                        Logger.Warn(e, "SpineConnection - could not end " + processName);
                    }
                }
            }
        }

        private ValidateResponse Validate()
        {
            // A challenge and a signature must both be present; calling without a fresh
            // SignChallenge fails here.
            if (this.activateResponse == null || this.signedData == null)
            {
                throw new InvalidOperationException(UserInterfaceStrings.AuthenticationError);
            }

            // Sends the session id, the challenge with the Signature that came with it, the
            // certificate uid, the card's signature and the mobility flag.
            var request = new ValidateRequest(this.sessionId, this.activateResponse.Challenge, this.activateResponse.Signature, this.uid, this.signedData, this.Mobility ? "1" : "0");
            var replyUrl = this.activateResponse.ReplyUrl;
            // The challenge is cleared before the post, so a failed or repeated validation cannot
            // reuse it.
            this.activateResponse = null;
            this.signedData = null;

            var response = new ValidateResponse(this.webRequestResponse.Post(replyUrl, request.Request));

            // Any error code is a failure. The details also go out as a non-forced update event,
            // and the server's message, or the generic error, becomes the exception text.
            if (!string.IsNullOrEmpty(response.ErrorCode))
            {
                Logger.Warn(string.Format(CultureInfo.CurrentCulture, "SpineConnection - validation failed: {0} {1} ({2})", response.ErrorCode, response.ErrorMessage, response.ErrorReporter));
                this.eventAggregator.GetEvent<OnUpdateRequiredEvent>().Publish(new OnUpdateDetails(response, false));
                throw new InvalidOperationException(string.IsNullOrEmpty(response.ErrorMessage) ? UserInterfaceStrings.AuthenticationError : response.ErrorMessage);
            }

            return response;
        }

        private void LogIn(bool announce)
        {
            lock (this.lockObject)
            {
                // The lock state is cleared, and Stop before Start restarts the timer if it was
                // already running.
                this.IsLoggedIn = true;
                this.IsLocked = false;
                this.sessionTimer.Stop();
                this.sessionTimer.Start();
            }

            // announce is false only in the no-roles log-off case, where the no-roles error is
            // published instead.
            if (announce)
            {
                this.eventAggregator.GetEvent<OnLoggedIntoSpineEvent>().Publish(null);
            }
        }

        private void OnSessionTimerTick()
        {
            // Read once, so a Disconnect between the checks below cannot leave a null mid-tick.
            var response = this.ValidationResponse;
            if (!this.IsLoggedIn || response == null)
            {
                return;
            }

            // An expiry of MinValue is never treated as reached, and the expiry is compared as
            // UTC. For example, with an expiry of 10:00:00 UTC, a tick at 10:00:00 stops the timer
            // and publishes the expiry event instead of a tick.
            if (response.ExpiryTime > DateTime.MinValue && response.ExpiryTime <= DateTime.UtcNow)
            {
                this.sessionTimer.Stop();
                this.eventAggregator.GetEvent<OnSpineSessionExpiredEvent>().Publish(null);
                return;
            }

            this.eventAggregator.GetEvent<OnSessionTimerElapsedEvent>().Publish(null);
        }
    }
}
