using System.Windows.Forms;

namespace Obnevio.Connector.Utils
{
    internal static class SendKeyUtil
    {
        /// <summary>
        /// Types the keys (SendKeys notation, e.g. "{ENTER}") into the window, which is brought to the front first.
        /// </summary>
        public static void SendKey(string keys, int hwnd)
        {
            WindowManageUtil.ForceForegroundWindow(new System.IntPtr(hwnd));
            SendKeys.SendWait(keys);
        }
    }
}
