/*
 * Builds a validate request from a configured template. The constructor combines the caller's
 * session id, challenge, signature, uid and mobility with a device id, several DefaultSettings
 * values, and the caller's signed data, which GetSMIMEResponse wraps in a MIME message and
 * base64-encodes. Request formats all eleven values once and caches the string.
 */
namespace GARRADEX.SpineClient
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;

    using GARRADEX.NeoCrossCutter;

    using NLog;

    public class ValidateRequest
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string template = DefaultSettings.SpineClientValidateRequestTemplate;

        private string authMethod;
        private string appUrl;
        private string logSessionId;
        private string deviceId;
        private string service;
        private string challenge;
        private string signature;
        private string uid;
        private string cardType;
        private string response;
        private string mobility;
        private string request;

        public string Request
        {
            get
            {
                if (this.request == null)
                {
                    // The template slots are {0} auth method, {1} app URL, {2} session id, {3}
                    // device id, {4} service, {5} challenge, {6} signature, {7} uid, {8} card
                    // type, {9} encoded response and {10} mobility.
                    this.request = string.Format(
                        CultureInfo.CurrentCulture,
                        this.template,
                        this.authMethod,
                        this.appUrl,
                        this.logSessionId,
                        this.deviceId,
                        this.service,
                        this.challenge,
                        this.signature,
                        this.uid,
                        this.cardType,
                        this.response,
                        this.mobility);                    
                }

                return this.request;
            }
        }

        public ValidateRequest(string sessionId, string challenge, string signature, string uid, string response, string mobility)
        {
            this.logSessionId = sessionId;
            this.challenge = challenge;
            this.signature = signature;
            this.response = this.GetSMIMEResponse(response);
            this.uid = uid;
            this.mobility = mobility;
            this.deviceId = DeviceIdGenerator.GetDeviceId();
            this.cardType = DefaultSettings.SpineClientValidateCardType;
            this.authMethod = DefaultSettings.SpineClientValidateAuthMethod;
            this.appUrl = DefaultSettings.SpineClientValidateAppUrl;
            this.service = DefaultSettings.SpineClientValidateService;

            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "ValidateRequest"));
        }

        /// <summary>
        /// Puts the signed data at {0} of the MimeResponse template, then base64-encodes the
        /// result's Encoding.Default bytes. For example, if the filled template were "AB", the
        /// bytes 41 42 would encode to "QUI=".
        /// </summary>
        private string GetSMIMEResponse(string signedData)
        {
            string signedMessage = string.Format(DefaultSettings.MimeResponse, signedData);
            return Convert.ToBase64String(Encoding.Default.GetBytes(signedMessage));
        }
    }
}
