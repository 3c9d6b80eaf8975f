/*
 * Stand-in for System.Windows.SystemParameters of WPF's PresentationFramework (see README): the
 * agent reads only IsTabletPC of it, and this machine is no tablet.
 */
namespace System.Windows
{
    public static class SystemParameters
    {
        public static bool IsTabletPC => false;
    }
}
