/*
 * Defines the Oberthur Series 8 applet descriptions, one subclass per enrollment mode. Each
 * constructor builds an AppletType from its number, passes the mode's enum name to AppletDetails
 * and sets the OBERTHURSERIES8 bit of AppletMask. HSCompatibilityAppletDetails gives 1 and
 * "COMPATIBILITY"; HSOberthurAgileAppletDetails gives 2 and "AGILE".
 */
using GARRADEX.CardCAPICSP;

namespace ICSP
{
    /// <summary>
    /// An applet of the Oberthur Series 8 card, reached by switching the card to its enrollment mode.
    /// </summary>
    public class HSOTSeries8CardAppletDetails : AppletDetails
    {
        public HSOTSeries8CardAppletDetails(int appletId, OTEnrollmentMode enrollmentMode)
            : base(new AppletType(appletId), GetEnrollmentModeString(enrollmentMode))
        {
            EnrollmentMode = enrollmentMode;
            // The |= keeps any mask bits the base constructor already set and adds bit 1.
            AppletMask |= SupportedAppletDetails.OBERTHURSERIES8;
        }

        public OTEnrollmentMode EnrollmentMode { get; }

        public string EnrollmentModeString => GetEnrollmentModeString(EnrollmentMode);

        public static string GetEnrollmentModeString(OTEnrollmentMode enrollmentMode)
        {
            return enrollmentMode.ToString();
        }
    }

    public class HSCompatibilityAppletDetails : HSOTSeries8CardAppletDetails
    {
        public HSCompatibilityAppletDetails()
            : base(1, OTEnrollmentMode.COMPATIBILITY)
        {
        }
    }

    public class HSOberthurAgileAppletDetails : HSOTSeries8CardAppletDetails
    {
        public HSOberthurAgileAppletDetails()
            : base(2, OTEnrollmentMode.AGILE)
        {
        }
    }
}
