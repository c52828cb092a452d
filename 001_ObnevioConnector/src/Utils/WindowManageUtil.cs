using System;
using Obnevio.Connector.Native;

namespace Obnevio.Connector.Utils
{
    internal static class WindowManageUtil
    {
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Restores the window when minimised and brings it to the front.
        /// </summary>
        public static void ForceForegroundWindow(IntPtr hwnd)
        {
            if (Methods.IsIconic(hwnd))
                Methods.ShowWindow(hwnd, SW_RESTORE);
            Methods.SetForegroundWindow(hwnd);
        }
    }
}
