/*
 * Builds a set-role request from a configured template. The constructor takes the target URL, the
 * selected role id, the ssbMode and a ProtectedData-protected token, which it decrypts and
 * percent-encodes. It also adds a GAC version from VersionHelper and a fallback status from
 * DefaultSettings. Request formats these once and caches the string.
 */
namespace GARRADEX.SpineClient
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Security.Cryptography;
    using System.Text;

    using GARRADEX.NeoCrossCutter;
    using GARRADEX.NeoCrossCutter.Logging;
    using GARRADEX.SpineClient.Structures;

    using NLog;

    [Insulate]
    public class SetRoleRequest : ISetRoleRequest
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Member Variables

        private readonly string template = DefaultSettings.SpineClientSetRoleRequestTemplate;

        #region Request Flags
        private string url;
        private string token;
        private string selectedRoleId;
        private string ssbMode;
        private string gacVersion;
        private string fallbackStatus;
        private string request;
        #endregion
        #endregion

        #region Service Request Construction
        public string Request
        {
            get 
            {
                if (this.request == null)
                {
                    // The template slots are {0} url, {1} token, {2} role id, {3} ssbMode, {4} GAC
                    // version and {5} fallback status.
                    this.request = string.Format(
                        CultureInfo.CurrentCulture,
                        this.template,
                        this.url,
                        this.token,
                        this.selectedRoleId,
                        this.ssbMode,
                        this.gacVersion,
                        this.fallbackStatus);
                }

                return this.request; 
            }
        }
        #endregion

        #region Constructors

        [LogInterceptor]
        public SetRoleRequest(string url, byte[] token, string selectedRoleId, string ssbMode)
        {
            this.url = url;
            // Unprotect needs data protected by the same Windows user with no entropy.
            // EscapeDataString then percent-encodes the decrypted text, so that, for example, a
            // "+" becomes "%2B" and survives inside a URL or form body.
            this.token = Uri.EscapeDataString(Encoding.Default.GetString(ProtectedData.Unprotect(token, null, DataProtectionScope.CurrentUser)));
            this.selectedRoleId = selectedRoleId;
            this.ssbMode = ssbMode;
            this.gacVersion = VersionHelper.GetGacVersion();
            this.fallbackStatus = DefaultSettings.SpineClientSetRoleFallbackStatus;

            Logger.Debug(string.Format(CultureInfo.CurrentCulture, "SetRoleRequest"));
        }
        #endregion
    }
}
