using System;
using System.Diagnostics;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    internal static class ProcessInfoHelper
    {
        /// <summary>
        /// Which Chromium browser runs the process: Chrome, Chromium Edge, another one (Others), or Undefined when
        /// the process is gone.
        /// </summary>
        public static LFCChromeClients GetChromeClientType(int processId)
        {
            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    if (string.Compare(process.ProcessName, AutomationUIUtil.ChromeProcessName, true) == 0)
                        return LFCChromeClients.Chrome;
                    if (string.Compare(process.ProcessName, AutomationUIUtil.EdgeChromiumProcessName, true) == 0)
                        return LFCChromeClients.EdgeChromium;
                    return LFCChromeClients.Others;
                }
            }
            catch (ArgumentException)
            {
                return LFCChromeClients.Undefined;
            }
        }

        /// <summary>
        /// The browser of the process that owns the window; Undefined when the window's process can't be read.
        /// </summary>
        public static LFCChromeClients GetChromeClientType(IntPtr hwnd)
        {
            int processId = 0;
            try
            {
                Methods.GetWindowThreadProcessId(hwnd, out processId);
            }
            catch (Exception)
            {
                return LFCChromeClients.Undefined;
            }
            return GetChromeClientType(processId);
        }
    }
}
