using System;
using System.Windows.Forms;

namespace Obnevio.Connector.Utils
{
    internal static class SendKeyUtil
    {
        /// <summary>
        /// Brings the window to the foreground and sends it the keys, in SendKeys notation (e.g.
        /// "{ENTER}"), waiting until they are processed.
        /// </summary>
        public static void SendKey(string keys, int hwnd)
        {
            WindowManageUtil.ForceForegroundWindow(new IntPtr(hwnd));
            SendKeys.SendWait(keys);
        }
    }
}
