/*
 * Parses the reply to an activate request. The constructor pulls fourteen named parameters out of
 * the raw response text through RegexHelper.GetNamedParameter and keeps them in read-only fields,
 * so the object is fixed once built. Only the challenge, signature and reply URL are exposed,
 * through read-only properties.
 */
namespace GARRADEX.SpineClient
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using NLog;

    public class ActivateResponse
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string version;
        private readonly string signature;
        private readonly string serverIp;
        private readonly string sspUrl;
        private readonly string appUrl;
        private readonly string logSessionId;
        private readonly string service;
        private readonly string errorUrl;
        private readonly string ticket;
        private readonly string authMethod;
        private readonly string replyUrl;
        private readonly string challenge;
        private readonly string downloadGacUrl;
        private readonly string latestGacVersion;

        public ActivateResponse(string response)
        {
            Logger.Trace(string.Format(CultureInfo.CurrentCulture, "ActivateResponse"));

            // Each call gets the full response string and a key, so these lines do not depend on
            // one another and their order does not matter. What a missing key yields depends on
            // RegexHelper.
            this.version = RegexHelper.GetNamedParameter(response, "gas_version");
            this.signature = RegexHelper.GetNamedParameter(response, "signature");
            this.serverIp = RegexHelper.GetNamedParameter(response, "server_ip");
            this.sspUrl = RegexHelper.GetNamedParameter(response, "ssp_url");
            this.appUrl = RegexHelper.GetNamedParameter(response, "app_url");
            this.logSessionId = RegexHelper.GetNamedParameter(response, "log_session_id");
            this.service = RegexHelper.GetNamedParameter(response, "service");
            this.errorUrl = RegexHelper.GetNamedParameter(response, "error_url");
            this.ticket = RegexHelper.GetNamedParameter(response, "ticket");
            this.authMethod = RegexHelper.GetNamedParameter(response, "auth_method");
            this.replyUrl = RegexHelper.GetNamedParameter(response, "reply_url");
            this.challenge = RegexHelper.GetNamedParameter(response, "challenge");
            this.downloadGacUrl = RegexHelper.GetNamedParameter(response, "download_gac_url");
            this.latestGacVersion = RegexHelper.GetNamedParameter(response, "latest_gac_version");
        }

        /// <summary>
        /// Value of the challenge parameter. ValidateRequest's constructor takes a challenge and a
        /// signature by the same names.
        /// </summary>
        public string Challenge
        {
            get { return this.challenge; }
        }

        public string Signature
        {
            get { return this.signature; }
        }

        /// <summary>
        /// Value of the reply_url parameter in the response text.
        /// </summary>
        public string ReplyUrl
        {
            get { return this.replyUrl; }
        }
    }
}
