/*
 * Reports how many seconds have passed since the last user input and can reset the Windows idle
 * timer. The idle time comes from GetLastInputInfo. The reset sends two synthetic relative mouse
 * moves that cancel each other out.
 */
using Core.Enums;

namespace Core
{
    using System;
    using System.Windows.Automation;
    using NLog;

    public class WindowsInput : IInputTiming
    {
        public WindowsInput()
        {
        }

        public int GetLastUserInputTimeInSeconds()
        {
            LASTINPUTINFO lastInputInfo = new LASTINPUTINFO();
            // GetLastInputInfo expects CbSize to hold the struct size before the call.
            lastInputInfo.CbSize = (uint) System.Runtime.InteropServices.Marshal.SizeOf(lastInputInfo);
            lastInputInfo.DwTime = 0;
            NativeMethods.GetLastInputInfo(ref lastInputInfo);

            // Example: TickCount 125000 and DwTime 95000 give 30000 ms, so 30; integer division
            // drops any remainder.
            return (Environment.TickCount - (int) lastInputInfo.DwTime) / 1000;
        }
        
        public void ResetWindowsIdleTimer()
        {
            MoveMouse(1, 1);
            // Moving back by the same offset leaves the pointer where it was, while both moves
            // still count as input.
            MoveMouse(-1, -1);
        }

        private void MoveMouse(int x, int y)
        {
            NativeMethods.MOUSEINPUT mouseInput = default(NativeMethods.MOUSEINPUT);
            mouseInput.dx = x;
            mouseInput.dy = y;
            mouseInput.mouseData = 0;
            mouseInput.time = 0;
            // Without the absolute flag, dx and dy are offsets from the current pointer position.
            mouseInput.dwFlags = (uint)(MouseEventFlags.MOUSEEVENTF_MOVE);
            NativeMethods.INPUT[] inputs = new NativeMethods.INPUT[1];
            inputs[0].type = NativeMethods.INPUT_MOUSE;
            inputs[0].mi = mouseInput;
            NativeMethods.SendInput(1, inputs, System.Runtime.InteropServices.Marshal.SizeOf(inputs[0].GetType()));
        }
    }
}
