/*
 * Stand-in for the national sign-in ("Spine") server, for running the agent and its tests on this
 * machine. It answers the four requests that 011 GARRADEX.SpineClient sends, each read from the
 * request it gets:
 *   activate (createAuthenticationKeyRequest) -> a fresh challenge, its server signature and the
 *                                               reply URL (this server's /validate);
 *   validate (validateRequest)               -> checks that the challenge is one it issued, that
 *                                               the card's PKCS#7 signs that challenge and that the
 *                                               signing certificate is the user the request names,
 *                                               then opens a session for that user with the roles
 *                                               from users.txt and a ticket;
 *   set role (setRoleRequest)                -> sets one of the session's roles (not once it has expired);
 *   logout (logoutRequest)                   -> ends the session.
 * Replies to activate, validate and logout are name=value lines (percent-encoded values); set role
 * replies with <STATUS>, <LAUNCH_URI> and <HTML>. It listens on 127.0.0.1 only.
 */
namespace SpineServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Xml.Linq;

    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Cms;

    public sealed class SpineStandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseUrl;
        private readonly string usersFile;
        private readonly TimeSpan sessionLength;
        private readonly byte[] serverKey = new byte[32];
        private readonly Dictionary<string, string> challenges = new Dictionary<string, string>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly object lockObject = new object();

        public SpineStandInServer(int port, string usersFile, TimeSpan sessionLength)
        {
            this.baseUrl = "http://127.0.0.1:" + port + "/";
            this.usersFile = usersFile;
            this.sessionLength = sessionLength;
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(this.serverKey);
            }

            this.listener.Prefixes.Add(this.baseUrl);
        }

        /// <summary>The URL that the ActivatePOSTURL setting points at.</summary>
        public string Url
        {
            get { return this.baseUrl + "authenticate"; }
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SpineServer.exe <port> [users file] [session seconds]");
                Environment.Exit(2);
            }

            var usersFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users.txt");
            var seconds = args.Length > 2 ? int.Parse(args[2]) : 8 * 3600;
            var server = new SpineStandInServer(int.Parse(args[0]), usersFile, TimeSpan.FromSeconds(seconds));
            server.Start();
            Console.WriteLine("Spine stand-in listening; ActivatePOSTURL=" + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true, Name = "Spine stand-in" }.Start();
        }

        public void Dispose()
        {
            this.listener.Close();
        }

        private static string Field(XDocument request, string name)
        {
            var element = request.Descendants().FirstOrDefault(e => e.Name.LocalName == name);
            return element != null ? element.Value.Trim() : string.Empty;
        }

        private static string Parameters(params string[] namesAndValues)
        {
            var text = new StringBuilder();
            for (var i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                text.Append(namesAndValues[i]).Append('=').Append(Uri.EscapeDataString(namesAndValues[i + 1] ?? string.Empty)).Append("\r\n");
            }

            return text.ToString();
        }

        private static string Random(int bytes)
        {
            var data = new byte[bytes];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(data);
            }

            return BitConverter.ToString(data).Replace("-", string.Empty).ToLowerInvariant();
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status = 200;
                string reply;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }

                    reply = this.Answer(XDocument.Parse(body));
                }
                catch (Exception e)
                {
                    status = 500;
                    reply = "error_message=" + Uri.EscapeDataString(e.Message) + "\r\n";
                }

                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "text/plain; charset=UTF-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private string Answer(XDocument request)
        {
            switch (request.Root.Descendants().First(e => e.Name.LocalName == "Body").Elements().First().Name.LocalName)
            {
                case "createAuthenticationKeyRequest":
                    return this.Activate(request);
                case "validateRequest":
                    return this.Validate(request);
                case "setRoleRequest":
                    return this.SetRole(request);
                case "logoutRequest":
                    return this.Logout(request);
                default:
                    throw new InvalidOperationException("unknown request");
            }
        }

        private string Sign(string challenge)
        {
            using (var hmac = new HMACSHA256(this.serverKey))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(challenge)));
            }
        }

        private string Activate(XDocument request)
        {
            var logSessionId = Field(request, "log_session_id");
            var challenge = Random(20);
            lock (this.lockObject)
            {
                this.challenges[challenge] = logSessionId;
            }

            return Parameters(
                "gas_version", "1.0", "service", Field(request, "service"), "auth_method", Field(request, "auth_method"),
                "log_session_id", logSessionId, "challenge", challenge, "signature", this.Sign(challenge),
                "reply_url", this.baseUrl + "validate");
        }

        private string Validate(XDocument request)
        {
            var challenge = Field(request, "challenge");
            var logSessionId = Field(request, "log_session_id");
            var uid = Field(request, "uid");
            string issuedTo;

            lock (this.lockObject)
            {
                if (!this.challenges.TryGetValue(challenge, out issuedTo) || issuedTo != logSessionId || Field(request, "signature") != this.Sign(challenge))
                {
                    return Failure("CHALLENGE", "The challenge was not issued to this session.");
                }

                this.challenges.Remove(challenge);
            }

            string failure = CheckCardSignature(Field(request, "response"), challenge, uid);
            if (failure != null)
            {
                return Failure("SIGNATURE", failure);
            }

            var lines = File.ReadAllLines(this.usersFile)
                .Where(l => !l.StartsWith("#", StringComparison.Ordinal) && l.Trim().Length > 0)
                .Select(l => l.Split('|'))
                .Where(f => f[0] == uid)
                .ToList();
            if (lines.Count == 0)
            {
                return Failure("USER", "Unknown user " + uid + ".");
            }

            Session session;
            lock (this.lockObject)
            {
                // Verifying again in the same log session (an unlock) keeps that session.
                session = this.sessions.Values.FirstOrDefault(s => s.LogSessionId == logSessionId && s.Uid == uid);
                if (session == null)
                {
                    session = new Session
                    {
                        Ticket = Random(24), SessionId = Guid.NewGuid().ToString(), LogSessionId = logSessionId, Uid = uid,
                        Name = lines[0][1], LogonTime = DateTime.UtcNow, ExpiryTime = DateTime.UtcNow + this.sessionLength,
                        Roles = lines.Where(f => f.Length > 2).Select(f => f.Skip(2).ToArray()).ToList()
                    };
                    this.sessions[session.Ticket] = session;
                }
            }

            var reply = Parameters(
                "cn", session.Name, "uid", session.Uid, "session_id", session.SessionId, "sso_ticket", session.Ticket,
                "logon_time", session.LogonTime.ToString("o"), "expiry_time", session.ExpiryTime.ToString("o"));
            return reply + string.Concat(session.Roles.Select(r => Parameters("role", string.Join("|", r))));
        }

        private static string Failure(string code, string message)
        {
            return Parameters("error_code", code, "error_message", message, "error_reporter", "Spine stand-in");
        }

        /// <summary>
        /// The response is Base64 of an S/MIME text whose body is the Base64 PKCS#7 that the
        /// card made. Returns why it fails, or null when it is good.
        /// </summary>
        private static string CheckCardSignature(string response, string challenge, string uid)
        {
            try
            {
                var mime = Encoding.UTF8.GetString(Convert.FromBase64String(response)).Replace("\r\n", "\n");
                var cms = new CmsSignedData(Convert.FromBase64String(mime.Substring(mime.IndexOf("\n\n", StringComparison.Ordinal) + 2)));
                var content = new MemoryStream();
                cms.SignedContent.Write(content);
                if (!content.ToArray().SequenceEqual(Encoding.UTF8.GetBytes(challenge)))
                {
                    return "The signed data is not the challenge.";
                }

                foreach (SignerInformation signer in cms.GetSignerInfos().GetSigners())
                {
                    var certificate = cms.GetCertificates().EnumerateMatches(signer.SignerID).First();
                    if (!signer.Verify(certificate))
                    {
                        return "The signature does not verify.";
                    }

                    if (!certificate.SubjectDN.GetValueList(X509Name.CN).Contains(uid))
                    {
                        return "The card is not " + uid + "'s.";
                    }

                    return null;
                }

                return "The signed data has no signer.";
            }
            catch (Exception e)
            {
                return "The signed data cannot be read: " + e.Message;
            }
        }

        private Session FindSession(string ticket)
        {
            lock (this.lockObject)
            {
                Session session;
                return this.sessions.TryGetValue(ticket, out session) && session.ExpiryTime > DateTime.UtcNow ? session : null;
            }
        }

        private string SetRole(XDocument request)
        {
            var session = this.FindSession(Uri.UnescapeDataString(Field(request, "token")));
            var roleId = Field(request, "demographicRole");

            if (session == null || !session.Roles.Any(r => r[0] == roleId))
            {
                return "<STATUS>FAILED</STATUS><LAUNCH_URI></LAUNCH_URI><HTML>" + (session == null ? "No such session." : "No such role.") + "</HTML>";
            }

            session.RoleId = roleId;
            return "<STATUS>OK</STATUS><LAUNCH_URI>" + Field(request, "url") + "</LAUNCH_URI><HTML></HTML>";
        }

        private string Logout(XDocument request)
        {
            bool ended;
            lock (this.lockObject)
            {
                ended = this.sessions.Remove(Field(request, "ticket"));
            }

            return Parameters("gas_version", "1.0", "service", Field(request, "service"), "log_session_id", Field(request, "log_session_id"), "logout_code", ended ? "0" : "1");
        }

        private sealed class Session
        {
            public string Ticket;
            public string SessionId;
            public string LogSessionId;
            public string Uid;
            public string Name;
            public DateTime LogonTime;
            public DateTime ExpiryTime;
            public List<string[]> Roles;
            public string RoleId;
        }
    }
}
