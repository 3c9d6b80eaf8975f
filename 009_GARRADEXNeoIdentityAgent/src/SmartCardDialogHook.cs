using System;
using System.Text;
using System.Collections.Generic;
using GARRADEX.NeoCrossCutter;

namespace GARRADEX.NeoIdentityAgent
{
    /// <summary>
    /// Class to handle dynamic changes to SmartCard PINs interface, under Win7
	/// Finds window using window text.
    /// </summary>
    public class SmartCardDialogHook : IDisposable
    {
        private static NativeMethods.WinEventDelegate procDelegate = new NativeMethods.WinEventDelegate(WinEventProc);
        private static Dictionary<string, byte> detectionStrings = new Dictionary<string, byte>(StringComparer.InvariantCultureIgnoreCase);
        private IntPtr eventHook = IntPtr.Zero;

        private const int WMGetTextLength = 0x000E;
        private const uint WMGetText = 0x000D;
        private const uint EventObjectNameChange = 0x800C;
        private const uint EventObjectShow = 0x8002;
        private const uint WinEventOutOfContext = 0;

        /// <summary>
        /// Starts capturing window events for use with the smartcard dialogue
        /// </summary>
        public void StartCapturing()
        {
            if (ConfigReader.Instance.GetBool(ConfigurationKeys.EnableSmartCardDialogHook))
            {
                eventHook = NativeMethods.SetWinEventHook(EventObjectShow, EventObjectShow, IntPtr.Zero, procDelegate, 0, 0, WinEventOutOfContext);
            }
        }

        /// <summary>
        /// Stops capturing Win events for the SmartCard dialog.
        /// </summary>
        public void StopCapturing()
        {
            NativeMethods.UnhookWinEvent(eventHook);
            eventHook = IntPtr.Zero;
        }

        /// <summary>
        /// Adds a window name that should bring the dialogue to focus
        /// </summary>
        /// <param name="label">The text contained by the window to detect</param>
        public void AddWindowLabel(string label)
        {
            if (!detectionStrings.ContainsKey(label))
                detectionStrings.Add(label, 0);
        }

        private static void WinEventProc(IntPtr windowHandleEventHook, uint eventType, IntPtr windowHandle, int idObject, int idChild, uint eventThread, uint dwmsEventTime)
        {
            if (idObject != NativeMethods.OBJIDWINDOW || idChild != NativeMethods.CHILDIDSELF)
                return;

            var controlText = GetControlText(windowHandle);
            if (detectionStrings.ContainsKey(controlText))
                NativeMethods.SetForegroundWindow(windowHandle);
        }

        private static string GetControlText(IntPtr windowHandle)
        {
            StringBuilder message = new StringBuilder();

            int length = (int)NativeMethods.SendMessage(windowHandle, WMGetTextLength, 0, 0);

            if (length > 0)
            {
                message = new StringBuilder(length + 1);

                NativeMethods.SendMessage(windowHandle, WMGetText, message.Capacity, message);
            }

            return message.ToString();
        }

        public void Dispose()
        {
            if (eventHook != IntPtr.Zero)
                StopCapturing();
        }
    }
}
