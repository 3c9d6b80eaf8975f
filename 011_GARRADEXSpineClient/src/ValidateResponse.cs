/*
 * Turns the text of a validate reply into read-only values: the session and user, the error
 * fields, the post-auth state and the job roles. The constructor reads every named parameter once
 * through RegexHelper. It converts the two times with ReadTime, the state with an enum parse and
 * each role with ReadRole, and nothing changes afterwards. The constructor makes no success check,
 * and success fields and error fields are read alike.
 */
namespace GARRADEX.SpineClient
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using GARRADEX.NeoCrossCutter;
    using GARRADEX.SpineClient.Structures;

    using NLog;

    /// <summary>
    /// The server's answer to a ValidateRequest: the session and its user, or an error. Each role
    /// comes as a named parameter "role" whose value holds the role's fields, '|' between them:
    /// id|value|organisation code|organisation|position|staff group|staff sub-group.
    /// </summary>
    public class ValidateResponse
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public enum PostAuthState
        {
            NONE,
            SHOULD_UPDATE,
            MUST_UPDATE
        }

        public ValidateResponse(string response)
        {
            Logger.Trace(string.Format(CultureInfo.CurrentCulture, "ValidateResponse"));

            this.Cn = RegexHelper.GetNamedParameter(response, "cn");
            this.Uid = RegexHelper.GetNamedParameter(response, "uid");
            this.SessionId = RegexHelper.GetNamedParameter(response, "session_id");
            this.SsoTicket = RegexHelper.GetNamedParameter(response, "sso_ticket");
            this.LogonTime = ReadTime(RegexHelper.GetNamedParameter(response, "logon_time"));
            this.ExpiryTime = ReadTime(RegexHelper.GetNamedParameter(response, "expiry_time"));
            this.PostAuthMessage = RegexHelper.GetNamedParameter(response, "post_auth_message");
            this.ErrorCode = RegexHelper.GetNamedParameter(response, "error_code");
            this.ErrorMessage = RegexHelper.GetNamedParameter(response, "error_message");
            this.ErrorReporter = RegexHelper.GetNamedParameter(response, "error_reporter");

            PostAuthState state;
            // Case is ignored, so "should_update" gives SHOULD_UPDATE. A missing value, or text
            // that names no member, gives NONE instead of throwing.
            this.PostAuthStateValue = Enum.TryParse(RegexHelper.GetNamedParameter(response, "post_auth_state"), true, out state) ? state : PostAuthState.NONE;

            // Each "role" parameter value becomes one JobRole, and ToList fixes the roles at the
            // moment the reply is parsed.
            this.Roles = RegexHelper.GetNamedParameters(response, "role").Select(ReadRole).ToList();
        }

        public string Cn { get; private set; }

        public string Uid { get; private set; }

        public string SessionId { get; private set; }

        public string SsoTicket { get; private set; }

        public DateTime LogonTime { get; private set; }

        public DateTime ExpiryTime { get; private set; }

        public IList<IJobRole> Roles { get; private set; }

        public PostAuthState PostAuthStateValue { get; private set; }

        public string PostAuthMessage { get; private set; }

        public string ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public string ErrorReporter { get; private set; }

        /// <summary>
        /// Both styles make the result UTC. A time with no offset is taken as UTC and one with an
        /// offset is converted, so 10:00+01:00 gives 09:00 UTC. Missing or unreadable text gives
        /// DateTime.MinValue rather than an exception.
        /// </summary>
        private static DateTime ReadTime(string value)
        {
            DateTime time;
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time) ? time : DateTime.MinValue;
        }

        private static IJobRole ReadRole(string value)
        {
            var fields = value.Split('|');
            // Missing trailing fields read as empty strings, so "R1|Clinician" gives Id R1, Value
            // Clinician and empty other fields. Fields past the seventh are dropped.
            Func<int, string> field = i => i < fields.Length ? fields[i] : string.Empty;

            return new JobRole
            {
                Id = field(0),
                Value = field(1),
                OrganisationCode = field(2),
                Organisation = field(3),
                Position = field(4),
                StaffGroup = field(5),
                StaffSubGroup = field(6)
            };
        }
    }
}
