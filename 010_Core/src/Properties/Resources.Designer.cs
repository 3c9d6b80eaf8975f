namespace Core.Properties
{
    /// <summary>
    /// Reads Core's own strings from Resources.resx, embedded as Core.Properties.Resources.resources.
    /// </summary>
    internal static class Resources
    {
        private static readonly System.Resources.ResourceManager resourceManager =
            new System.Resources.ResourceManager("Core.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to The smart card was removed while it was being checked. Insert your smart card and try again..
        /// </summary>
        internal static string ERR_SCARD_REMOVED_REVERIFICATION => resourceManager.GetString("ERR_SCARD_REMOVED_REVERIFICATION", Culture);
    }
}
