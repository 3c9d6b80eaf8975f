/*
 * Builds an activate request by filling a configured template with the session id, this machine's
 * device id, and an auth method, app URL and service from DefaultSettings. The values are gathered
 * in the constructor, and Request formats them once and caches the result.
 */
namespace GARRADEX.SpineClient
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;

    using GARRADEX.NeoCrossCutter;

    using NLog;

    public class ActivateRequest
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string template = DefaultSettings.SpineClientActivateRequestTemplate;
        private string authMethod;
        private string appUrl;
        private string logSessionId;
        private string deviceId;
        private string service;
        private string request;

        public ActivateRequest(string sessionId)
        {
            this.logSessionId = sessionId;
            // Computed here, so the DNS and network-interface lookups run once, when the object is
            // built.
            this.deviceId = DeviceIdGenerator.GetDeviceId();
            this.authMethod = DefaultSettings.SpineClientActivateAuthMethod;
            this.appUrl = DefaultSettings.SpineClientActivateAppUrl;
            this.service = DefaultSettings.SpineClientActivateService;

            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "ActivateRequest"));
        }

        public string Request
        {
            get 
            {
                if (this.request == null)
                {
                    // The template slots are {0} auth method, {1} app URL, {2} session id, {3}
                    // device id and {4} service. A template that refers to {5} or higher makes
                    // string.Format throw FormatException.
                    this.request = string.Format(
                        CultureInfo.CurrentCulture,
                        this.template,
                        this.authMethod,
                        this.appUrl,
                        this.logSessionId,
                        this.deviceId,
                        this.service);
                }

                return this.request;
            }
        }
    }
}
