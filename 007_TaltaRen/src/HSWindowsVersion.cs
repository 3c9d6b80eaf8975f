using System;

namespace TaltaRen
{
    public class HSWindowsVersion
    {
        //Win Major Minor Ver:  Name:
        //----------------------------
        //   5     1     1     XP
        //   5     2     1     XP Pro, x86-64
        //   6     0     2     Vista, Win Server 2008
        //   6     1     2     Win 7, Win Server 2008 R2
        //   6     2     2     Win 8, Win Server 2012
        //   6     3     2     Win 8.1, Win Server 2012 R2
        //  10     0     2     Win 10

        public bool IsThisWindows8OrHigher()
        {
            bool ret = false;

            var osVer = System.Environment.OSVersion;
            var vers = osVer.Version;

            if (osVer.Platform == PlatformID.Win32NT)
            {
                ret = (vers.Major == 6 && vers.Minor >= 2 || vers.Major > 6);
            }
            return ret;
        }
    }
}
