using System;
using System.Collections.Generic;
using System.Windows.Automation;
using System.Xml;
using Obnevio.Connector.ChromeRemoteDebugging;
using Obnevio.Connector.FirefoxRemoteDebugging;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Base of the works that read or write controls: scripts in the page of the working window (Chrome and Edge
    /// through their remote-debugging server, Firefox through its debugger server, IE through its document), and
    /// the live element of a node of the control tree.
    /// </summary>
    internal abstract class ControlWork : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ControlWork");
        private const string IEResultAttribute = "lfcscriptresult";

        public abstract string WorkName { get; }

        public abstract bool Execute(FlowContext context);

        /// <summary>
        /// Runs the script in the IE document of the window and gives its result as text; null when the document
        /// can't be reached or the script fails.
        /// </summary>
        public static string RunJavascript(FlowContext context, int ieServerHwnd, string script)
        {
            return context.InvokeOnUIThread(() =>
            {
                try
                {
                    mshtml.IHTMLDocument2 document = MSHtmlUtility.GetHTMLContent(new IntPtr(ieServerHwnd));
                    if (document == null)
                        return null;
                    // execScript gives no result, so the script leaves it on the body for the read below.
                    document.parentWindow.execScript(string.Format("document.body.setAttribute('{0}', String(eval(decodeURIComponent('{1}'))));",
                        IEResultAttribute, Uri.EscapeDataString(script)));
                    return Convert.ToString(document.body.getAttribute(IEResultAttribute, 0));
                }
                catch (Exception ex)
                {
                    log.Error("could not run the script in the IE document", ex);
                    return null;
                }
            });
        }

        /// <summary>
        /// Runs the script in the one page of the browser's remote-debugging server whose URL is the context's
        /// browser URL. Edge uses its own server setting.
        /// </summary>
        protected string EvaluateChromeScript(FlowContext context, string script)
        {
            LFCChromeClients client = ProcessInfoHelper.GetChromeClientType(new IntPtr(context.WorkingWindow));
            bool edge = client == LFCChromeClients.EdgeChromium;
            string server = edge ? Settings.Default.EdgeChromiumRemoteServer : Settings.Default.ChromeRemoteServer;
            if (string.IsNullOrEmpty(context.BrowserUrl))
                throw new LFCServiceException(CALDADORServiceErrorCode.FailReadChromePageUrl);
            if (string.IsNullOrEmpty(server))
                throw new LFCServiceException(CALDADORServiceErrorCode.ChromeRemoteDebuggerNotConfigured);

            List<ChromeDebugger> debuggers;
            try
            {
                debuggers = new Chrome(server).GetDebuggers(context.BrowserUrl);
            }
            catch (Exception ex)
            {
                log.Error("could not list the pages of the remote-debugging server", ex);
                if (edge)
                    throw new LFCServiceException(CALDADORServiceErrorCode.EdgeChromiumNotConfigured, OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.EdgeChromiumPreConfiguration));
                throw new LFCServiceException(CALDADORServiceErrorCode.ChromeNotConfigured, OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.ChromePreConfiguration));
            }
            try
            {
                if (debuggers.Count == 0)
                    throw new LFCServiceException(CALDADORServiceErrorCode.NoChromeTabWithURL);
                if (debuggers.Count > 1)
                    throw new LFCServiceException(CALDADORServiceErrorCode.MultiChromeTabWithSameURL);
                if (!debuggers[0].IsAvailable)
                    throw new LFCServiceException(CALDADORServiceErrorCode.FailConnectChromeRemoteDebugger);
                debuggers[0].Initialize();
                return debuggers[0].EvaluateResult(script);
            }
            finally
            {
                foreach (ChromeDebugger debugger in debuggers)
                    debugger.Dispose();
            }
        }

        /// <summary>
        /// Runs the script in the one tab of Firefox's debugger server whose URL is the context's browser URL.
        /// </summary>
        protected string EvaluateFirefoxScript(FlowContext context, string script)
        {
            if (string.IsNullOrEmpty(context.BrowserUrl))
                throw new LFCServiceException(CALDADORServiceErrorCode.FailReadFirefoxPageUrl);
            Firefox firefox;
            FirefoxDebugger debugger = OpenFirefoxTab(context.BrowserUrl, out firefox);
            using (firefox)
            using (debugger)
                return debugger.EvaluateResult(script);
        }

        /// <summary>
        /// Connects to Firefox's debugger server and gives the debugger of the one tab that shows the URL; the
        /// connection is to be disposed after the debugger.
        /// </summary>
        internal static FirefoxDebugger OpenFirefoxTab(string url, out Firefox firefox)
        {
            try
            {
                firefox = new Firefox();
            }
            catch (Exception ex)
            {
                log.Error("could not connect to the debugger server of Firefox", ex);
                throw new LFCServiceException(CALDADORServiceErrorCode.FirefoxNotConfigured, OnlineHelpUtil.ConstructHelpUrl(OnlineHelpPage.FirefoxPreConfiguration));
            }
            List<FirefoxDebugger> debuggers = firefox.GetDebuggers(url);
            int error = debuggers.Count == 0 ? CALDADORServiceErrorCode.FailGetFirefoxTab
                : debuggers.Count > 1 ? CALDADORServiceErrorCode.MultiFirefoxTabWithSameURL
                : debuggers[0].IsAvailable ? 0 : CALDADORServiceErrorCode.FailConnectFirefoxRemoteDebugger;
            if (error != 0)
            {
                firefox.Dispose();
                throw new LFCServiceException(error);
            }
            return debuggers[0];
        }

        /// <summary>
        /// The live element of a node of the control tree, found by its runtime id under the nearest window
        /// handle of the node or its ancestors; null when it is gone.
        /// </summary>
        protected AutomationElement Transform(XmlElement xmlElement)
        {
            int[] runtimeId;
            try
            {
                runtimeId = ControlTreeConverter.ConvertRuntimeId(xmlElement);
            }
            catch (FormatException)
            {
                return null;
            }
            for (XmlElement node = xmlElement; node != null; node = node.ParentNode as XmlElement)
            {
                int hwnd;
                if (int.TryParse(node.GetAttribute(Control.AttrNativeWindowHandle), out hwnd) && hwnd != 0)
                {
                    AutomationElement window = AutomationUIUtil.FromHandle(new IntPtr(hwnd));
                    return window == null ? null : window.FindFirst(TreeScope.Subtree, new PropertyCondition(AutomationElement.RuntimeIdProperty, runtimeId));
                }
            }
            return null;
        }
    }
}
