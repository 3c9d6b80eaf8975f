using System;

namespace Core
{
    /// <summary>
    /// The desktop calls that DesktopSwitching makes; the agent implements them.
    /// </summary>
    public interface INativeDesktop
    {
        /// <summary>Makes the desktop the input desktop; false when Windows refuses.</summary>
        bool SwitchDesktop(IntPtr hDesktop);

        /// <summary>Whether the desktop is the one that receives the user's input now.</summary>
        bool IsInputDesktop(IntPtr hDesktop);
    }
}
