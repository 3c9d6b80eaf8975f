/*
 * Builds a logout request from a configured template. The constructor decrypts the caller's SSO
 * ticket, computes the device id and reads the logout service name from DefaultSettings. Request
 * then formats these once and caches the result.
 */
namespace GARRADEX.SpineClient
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;

    using GARRADEX.NeoCrossCutter;

    using NLog;

    public class LogoutRequest
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string template = DefaultSettings.SpineClientLogoutRequestTemplate;
        private string service;
        private string ssoTicket;
        private string logSessionId;
        private string deviceId;
        private string uid;
        private string request;

        public string Request
        {
            get
            {
                if (this.request == null)
                {
                    // The template slots are {0} service, {1} ticket, {2} session id, {3} device
                    // id and {4} uid.
                    this.request = string.Format(
                        CultureInfo.CurrentCulture,
                        this.template,
                        this.service,
                        this.ssoTicket,
                        this.logSessionId,
                        this.deviceId,
                        this.uid);
                }

                return this.request;
            }
        }

        public LogoutRequest(string sessionId, byte[] ssoTicket, string uid)
        {
            this.logSessionId = sessionId;
            // The ticket must have been protected with ProtectedData by the same Windows user and
            // with no extra entropy; otherwise Unprotect throws CryptographicException.
            this.ssoTicket = Encoding.Default.GetString(ProtectedData.Unprotect(ssoTicket, null, DataProtectionScope.CurrentUser));
            this.uid = uid;
            this.deviceId = DeviceIdGenerator.GetDeviceId();
            this.service = DefaultSettings.SpineClientLogoutService;

            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "LogoutRequest"));
        }
    }
}
