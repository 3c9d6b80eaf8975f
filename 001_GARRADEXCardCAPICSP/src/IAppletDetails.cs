/*
 * Describes a card applet by its type, name, number and family mask bits.
 */
namespace GARRADEX.CardCAPICSP
{
    public interface IAppletDetails
    {
        AppletType AppletType { get; set; }
        string AppletName { get; }
        int AppletID { get; }
        int AppletMask { get; set; }
    }
}
