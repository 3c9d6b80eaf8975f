using GARRADEX.NeoCrossCutter;

namespace Core.Events
{
    public class OnDesktopSwitchedAfterWindowsUnlock : ThreadAwareEvent<object>
    {
    }
}
