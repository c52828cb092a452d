using System;
using Obnevio.Connector.Native;

namespace Obnevio.Connector.Utils
{
    internal static class WindowManageUtil
    {
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Brings the window to the front even when another process owns the foreground: the input of the
        /// foreground thread is attached to this thread for the time of the switch.
        /// </summary>
        public static void ForceForegroundWindow(IntPtr hwnd)
        {
            if (Methods.IsIconic(hwnd))
                Methods.ShowWindow(hwnd, SW_RESTORE);
            int processId;
            uint foregroundThread = Methods.GetWindowThreadProcessId(Methods.GetForegroundWindow(), out processId);
            uint thisThread = Methods.GetCurrentThreadId();
            bool attached = foregroundThread != thisThread && Methods.AttachThreadInput(thisThread, foregroundThread, true);
            Methods.SetForegroundWindow(hwnd);
            if (attached)
                Methods.AttachThreadInput(thisThread, foregroundThread, false);
        }
    }
}
