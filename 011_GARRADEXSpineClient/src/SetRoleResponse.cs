/*
 * Reads the STATUS, LAUNCH_URI and HTML tag values from a set-role reply through
 * RegexHelper.GetXmlTagValue. It exposes them as properties with private setters, so they are
 * fixed after construction.
 */
namespace GARRADEX.SpineClient
{
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using NLog;

    [ExcludeFromCodeCoverage]
    public class SetRoleResponse
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region Public Properties

        public string Html { get; private set; }

        public string Status { get; private set; }

        public string LaunchUri { get; private set; }
        #endregion

        #region Constructors
        public SetRoleResponse(string response)
        {
            Logger.Trace(string.Format(CultureInfo.CurrentCulture, "SetRoleResponse"));

            // Each of the three lookups gets the full response, so they do not depend on one
            // another.
            this.Status = RegexHelper.GetXmlTagValue(response, "STATUS");
            this.LaunchUri = RegexHelper.GetXmlTagValue(response, "LAUNCH_URI");
            this.Html = RegexHelper.GetXmlTagValue(response, "HTML");
        }
        #endregion
    }
}
