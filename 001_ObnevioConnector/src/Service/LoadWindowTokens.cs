/*
 * Records the title and URL of the flow's working window as the WindowTitle and WindowUrl tokens,
 * reading them through UI Automation. Execute calls QueryWindowInfo with the window handle and
 * appends each result to the token stored under the %(name) key, creating that token the first
 * time. For the recognised browsers, browser-specific helpers supply the URL, and the active tab's
 * name replaces the window title.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System.Diagnostics;
using System.Windows.Automation;

namespace Obnevio.Connector.Service
{
    internal class LoadWindowTokens : IWork
    {
        /// <summary>
        /// Bare token names. The context stores the tokens under the %(name) form built below,
        /// while the token's Name keeps the bare form.
        /// </summary>
        private const string WindowTitle = "WindowTitle";
        private const string WindowUrl = "WindowUrl";

        public string WorkName
        {
            get { return null; }
        }

        private string WindowTitleWithPercent = string.Format("%({0})", WindowTitle);
        private string WindowUrlWithPercent = string.Format("%({0})", WindowUrl);

        public bool Execute(FlowContext context)
        {
            string windowTitle, windowUrl;
            QueryWindowInfo(context.WorkingWindow,out windowTitle, out windowUrl);
            LFCTokenValue titleToken;
            // An existing token is reused, so each run adds another value to its list instead of
            // replacing it: two runs leave two titles in the token.
            if (!context.TryGetToken(WindowTitleWithPercent, out titleToken))
            {
                titleToken = new LFCTokenValue();
                titleToken.Name = WindowTitle;
            }
            titleToken.Value.Add(windowTitle);
            context.AddOrUpdateToken(WindowTitleWithPercent, titleToken);

            LFCTokenValue urlToken;
            if (!context.TryGetToken(WindowUrlWithPercent, out urlToken))
            {
                urlToken = new LFCTokenValue();
                urlToken.Name = WindowUrl;
            }
            urlToken.Value.Add(windowUrl);
            context.AddOrUpdateToken(WindowUrlWithPercent, urlToken);
            return true;
        }

        /// <summary>
        /// Both outputs stay empty when the handle has no automation element, when the element is
        /// neither a window nor supports the window pattern, or when its automation id starts with
        /// LFConnectorW.
        /// </summary>
        public static void QueryWindowInfo(int handle,out string windowTitle, out string windowUrl)
        {
            windowTitle = "";
            windowUrl = "";
            AutomationElement window = AutomationUIUtil.FromHandle(new System.IntPtr(handle));

            if (window == null)
            {
                return;
            }
            var type = window.Current.ControlType;
            bool isWindowPatternAvailable = AutomationUIUtil.IsWindowPatternAvailable(window);
            if (type != ControlType.Window && !isWindowPatternAvailable)
            {
                return;
            }

            string automationId = window.Current.AutomationId;
            if (!string.IsNullOrEmpty(automationId) && automationId.StartsWith("LFConnectorW"))
            {
                return;
            }

            windowTitle = window.Current.Name;
            string tabName = "";
            string className = window.Current.ClassName;
            int processId = window.Current.ProcessId;
            // A browser is recognised by both its process name and its window class. Chrome and
            // the Chromium-based Edge share a window class and the same helpers, so only the
            // process name tells them apart.
            using (Process process = Process.GetProcessById(processId))
            {
                if (process.ProcessName == AutomationUIUtil.IEProcessName && className == "IEFrame")
                {
                    windowUrl = AutomationUIUtil.GetIEUrl(process.Id, window);
                    tabName = AutomationUIUtil.GetIETabName(window);
                }
                else if (process.ProcessName == AutomationUIUtil.ChromeProcessName && className == "Chrome_WidgetWin_1")
                {
                    windowUrl = AutomationUIUtil.GetChromeUrl(window);
                    tabName = AutomationUIUtil.GetChromeTabName(window);
                }
                else if (process.ProcessName == AutomationUIUtil.FirefoxProcessName && className == "MozillaWindowClass")
                {
                    windowUrl = AutomationUIUtil.GetFirefoxUrl(window);
                    tabName = AutomationUIUtil.GetFirefoxTabName(window);
                }
                else if (process.ProcessName == AutomationUIUtil.EdgeProcessName && className == "ApplicationFrameWindow")
                {
                    windowUrl = AutomationUIUtil.GetEdgeUrl(window);
                    tabName = AutomationUIUtil.GetEdgeTabName(window);
                }
                else if (process.ProcessName == AutomationUIUtil.EdgeChromiumProcessName && className == "Chrome_WidgetWin_1")
                {
                    windowUrl = AutomationUIUtil.GetChromeUrl(window);
                    tabName = AutomationUIUtil.GetChromeTabName(window);
                }
                // A non-empty tab name replaces the window's own title; otherwise the title stays
                // as read above.
                if (!string.IsNullOrEmpty(tabName))
                {
                    windowTitle = tabName;
                }
            }
        }

        public static string WindowTitleTokenName
        {
            get { return WindowTitle; }
        }

        public static string WindowUrlTokenName
        {
            get { return WindowUrl; }
        }
    }
}
