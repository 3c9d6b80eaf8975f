namespace GARRADEX.SpineClient
{
    using System;
    using System.Linq;
    using System.Reflection;

    using GARRADEX.NeoCrossCutter;

    public static class VersionHelper
    {
        // returns a string in the format:
        // major. minor. build. revision
        // where major and minor are taken from the gac version in the config file
        // and build and revision are taken from the ricf version number
        public static string GetGacVersion()
        {
            var gacMajorMinorVersion = ConfigReader.Instance.GetString(ConfigurationKeys.RicfGacVersion).Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var ricfVersion = Assembly.GetExecutingAssembly().GetName().Version;

            var gacMajor = gacMajorMinorVersion.Length >= 1 ? gacMajorMinorVersion[0] : ricfVersion.Major.ToString();
            var gacMinor = gacMajorMinorVersion.Length >= 2 ? gacMajorMinorVersion[1] : ricfVersion.Minor.ToString();

            return string.Format("{0}. {1}. {2}. {3}", gacMajor, gacMinor, ricfVersion.Build, ricfVersion.Revision);
        }
    }
}
