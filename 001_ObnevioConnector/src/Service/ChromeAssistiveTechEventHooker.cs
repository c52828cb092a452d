using System;
using System.Text;
using System.Threading;
using Obnevio.Connector.Native;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Chromium builds the accessibility tree of a page only once an assistive technology asks for it. Start asks
    /// every render area of the browser window for its accessible object, as a screen reader would, and gives the
    /// browser a moment to build the tree.
    /// </summary>
    internal class ChromeAssistiveTechEventHooker
    {
        private const uint WM_GETOBJECT = 0x003D;
        private const int OBJID_CLIENT = -4;
        private const uint Timeout = 1000;

        public void Start(IntPtr hwnd)
        {
            bool asked = false;
            Methods.EnumChildWindows(hwnd, (child, lParam) =>
            {
                StringBuilder className = new StringBuilder(64);
                Methods.GetClassName(new IntPtr(child), className, className.Capacity);
                if (className.ToString() == Control.Class_Chrome_Tab)
                {
                    UIntPtr result;
                    Methods.SendMessageTimeout(new IntPtr(child), WM_GETOBJECT, IntPtr.Zero, new IntPtr(OBJID_CLIENT),
                        Methods.SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, Timeout, out result);
                    asked = true;
                }
                return true;
            }, 0);
            if (asked)
                Thread.Sleep(500);
        }
    }
}
