/*
 * Opens and closes the Windows on-screen keyboard, but only when the system reports itself as a
 * tablet PC; on other machines both calls return at once. ShowKeyboard starts the fixed osk.exe
 * path through the shell, and HideKeyboard finds that keyboard's window by its class name and
 * sends it a system command.
 */
using NLog;

namespace Core
{
    public class KeyboardProvider : IKeyboardProvider
    {
        private string touchKeyboardPathForSecondDesktop;

        public KeyboardProvider()
        {
            touchKeyboardPathForSecondDesktop = System.Environment.ExpandEnvironmentVariables("C:\\Windows\\System32\\osk.exe");
        }

        public void ShowKeyboard()
        {
            if (!IsTabletPC())
            {
                return;
            }

            // Nothing is started if the executable is absent.
            if (System.IO.File.Exists(touchKeyboardPathForSecondDesktop))
            {
                // SW_SHOWNOACTIVATE shows the keyboard without making it the active window.
                NativeMethods.ShellExecute(System.IntPtr.Zero, "open", touchKeyboardPathForSecondDesktop, "", "", NativeMethods.ShowCommands.SW_SHOWNOACTIVATE);
            }
        }

        public void HideKeyboard()
        {
            if (!IsTabletPC())
            {
                return;
            }
            
            System.IntPtr wPARAM = (System.IntPtr)61536;

            System.IntPtr keyboardWindow = NativeMethods.FindWindow("OSKMainClass", null);
            
            // FindWindow yields IntPtr.Zero when no such window exists, so nothing is sent if the
            // keyboard is not open.
            if (keyboardWindow != System.IntPtr.Zero)
            {
                NativeMethods.SendMessage(keyboardWindow, 274u, wPARAM, System.IntPtr.Zero);
            }
        }

        public bool IsTabletPC()
        {
			return System.Windows.SystemParameters.IsTabletPC;
        }
        
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
