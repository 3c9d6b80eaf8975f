/*
 * Describes an applet type by a number that can be set.
 */
namespace GARRADEX.CardCAPICSP
{
    public interface IAppletType
    {
        int AppletID { get; set; }
    }
}
