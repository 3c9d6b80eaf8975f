using System;

namespace Core.Enums
{
    [Flags]
    public enum MouseEventFlags : uint
    {
        MOUSEEVENTF_MOVE = 0x0001
    }
}
