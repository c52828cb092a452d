using System;
using Obnevio.Connector.Native;

namespace Obnevio.Connector.Utils
{
    internal static class WindowManageUtil
    {
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Restores a minimised window and brings it to the foreground, borrowing the input of the
        /// thread that owns the current foreground window (Windows lets only that thread switch).
        /// </summary>
        public static void ForceForegroundWindow(IntPtr hwnd)
        {
            if (Methods.IsIconic(hwnd))
                Methods.ShowWindow(hwnd, SW_RESTORE);
            uint foregroundThread = Methods.GetWindowThreadProcessId(Methods.GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = Methods.GetCurrentThreadId();
            if (foregroundThread == thisThread)
            {
                Methods.SetForegroundWindow(hwnd);
                return;
            }
            Methods.AttachThreadInput(thisThread, foregroundThread, true);
            Methods.SetForegroundWindow(hwnd);
            Methods.AttachThreadInput(thisThread, foregroundThread, false);
        }
    }
}
