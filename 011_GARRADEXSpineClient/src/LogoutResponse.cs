/*
 * Parses the reply to a logout request. The constructor extracts eight named parameters from the
 * raw response text through RegexHelper.GetNamedParameter and stores them in read-only fields, so
 * the values are fixed once the object is built.
 */
namespace GARRADEX.SpineClient
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using NLog;

    public class LogoutResponse
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string version;
        private readonly string service;
        private readonly string latestGacVersion;
        private readonly string downloadGacUrl;
        private readonly string serverIp;
        private readonly string logoutCode;
        private readonly string errorUrl;
        private readonly string logSessionId;

        public LogoutResponse(string response)
        {
            Logger.Trace(string.Format(CultureInfo.CurrentCulture, "LogoutResponse"));

            // Keys are lower-case names with underscores, passed as written. Each call gets the
            // whole response, so the order of these lines is free.
            this.version = RegexHelper.GetNamedParameter(response, "gas_version");
            this.service = RegexHelper.GetNamedParameter(response, "service");
            this.latestGacVersion = RegexHelper.GetNamedParameter(response, "latest_gac_version");
            this.downloadGacUrl = RegexHelper.GetNamedParameter(response, "download_gac_url");
            this.serverIp = RegexHelper.GetNamedParameter(response, "server_ip");
            this.logoutCode = RegexHelper.GetNamedParameter(response, "logout_code");
            this.errorUrl = RegexHelper.GetNamedParameter(response, "error_url");
            this.logSessionId = RegexHelper.GetNamedParameter(response, "log_session_id");
        }
    }
}
