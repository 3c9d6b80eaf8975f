namespace GARRADEX.NeoIdentityAgent.Resources
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    ///     The icons of Icons.resx. Each property hands out one shared Icon, so that a control's
    ///     icon can be compared with it (NotificationArea.IsLoggedIn does).
    /// </summary>
    internal class Icons
    {
        private static ResourceManager resourceMan;
        private static Icon chipConnected16;
        private static Icon chipNc16;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("GARRADEX.NeoIdentityAgent.Resources.Icons", typeof(Icons).Assembly);
                }
                return resourceMan;
            }
        }

        internal static Icon chip_connected_16 => chipConnected16 ?? (chipConnected16 = (Icon)ResourceManager.GetObject("chip_connected_16"));

        internal static Icon chip_nc_16 => chipNc16 ?? (chipNc16 = (Icon)ResourceManager.GetObject("chip_nc_16"));
    }
}
