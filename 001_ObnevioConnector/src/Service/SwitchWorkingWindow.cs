using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Makes the top-level window of the step the working window of the flow: the first visible window of the
    /// process whose class, URL (browsers) or title match. When there is none and the step names a program, the
    /// program is started. The window must be found, and be ready, within the step's timeout.
    /// </summary>
    internal class SwitchWorkingWindow : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.SwitchWorkingWindow");
        private const int DefaultTimeout = 30;

        private string _processName, _url, _windowTitle, _windowClass, _program, _arguments;
        private bool _preferWeb;
        private int _timeout = DefaultTimeout;

        public SwitchWorkingWindow(LFCStepDef workerDef)
        {
            foreach (LFCAttributeDef attr in workerDef.Attributes)
            {
                if (attr.Name == BuiltInConstant.ProcessName)
                    _processName = attr.Value;
                else if (attr.Name == BuiltInConstant.Url)
                    _url = attr.Value;
                else if (attr.Name == BuiltInConstant.WindowTitle)
                    _windowTitle = attr.Value;
                else if (attr.Name == BuiltInConstant.WindowClass)
                    _windowClass = attr.Value;
                else if (attr.Name == BuiltInConstant.PreferWeb)
                    _preferWeb = string.Compare(attr.Value, "True", true) == 0;
                else if (attr.Name == BuiltInConstant.Program)
                    _program = attr.Value;
                else if (attr.Name == BuiltInConstant.Arguments)
                    _arguments = attr.Value;
                else if (attr.Name == BuiltInConstant.TimeOut)
                    _timeout = Convert.ToInt32(attr.Value);
            }
        }

        public string WorkName
        {
            get { return null; }
        }

        public bool Execute(FlowContext context)
        {
            DateTime deadline = DateTime.Now.AddSeconds(_timeout);
            string url;
            int hwnd = FindWindow(out url);
            bool launched = false;
            if (hwnd == 0 && !string.IsNullOrEmpty(_program))
            {
                TokenUtility tokens = new TokenUtility(context);
                log.InfoFormat("starting {0}", _program);
                Process.Start(tokens.SubstituteTokens(_program, false), tokens.SubstituteTokens(_arguments ?? string.Empty, false)).Dispose();
                launched = true;
            }
            while (hwnd == 0 && DateTime.Now < deadline)
            {
                Wait(context);
                hwnd = FindWindow(out url);
            }
            if (hwnd == 0)
            {
                if (launched)
                    throw new LFCServiceException(CALDADORServiceErrorCode.SwitchingWindowNotLaunch, _program);
                if (!string.IsNullOrEmpty(_url))
                    throw new LFCServiceException(CALDADORServiceErrorCode.SwitchingWindowWithUrlNotFound, _url);
                throw new LFCServiceException(CALDADORServiceErrorCode.SwitchingWindowNotFound, _processName);
            }
            while (context.WindowStateProvider != null && context.WindowStateProvider.GetWindowState(hwnd) != StartingWindowState.Ready
                && DateTime.Now < deadline)
                Wait(context);

            log.InfoFormat("working window {0}", hwnd);
            context.WorkingWindow = hwnd;
            context.ContextWindow = new IntPtr(hwnd);
            context.PreferWeb = _preferWeb;
            context.BrowserUrl = url;
            context.WorkingWindowType = WindowHelpers.GetWindowType(new IntPtr(hwnd));
            return true;
        }

        private static void Wait(FlowContext context)
        {
            Thread.Sleep(500);
            if (context.IsForceTerminated)
                throw new LFCServiceException(LFCServiceErrors.USER_INTERRUPTED);
        }

        private int FindWindow(out string foundUrl)
        {
            int found = 0;
            string url = null;
            Methods.EnumWindows((hwnd, lParam) =>
            {
                IntPtr handle = new IntPtr(hwnd);
                if (!Methods.IsWindowVisible(handle) || !IsOfProcess(handle))
                    return true;
                StringBuilder className = new StringBuilder(256);
                Methods.GetClassName(handle, className, className.Capacity);
                if (!string.IsNullOrEmpty(_windowClass)
                    && AutomationUIUtil.GetCanonicClassName(className.ToString()) != AutomationUIUtil.GetCanonicClassName(_windowClass))
                    return true;
                string title, windowUrl;
                LoadWindowTokens.QueryWindowInfo(hwnd, out title, out windowUrl);
                if (!Matches(title, _windowTitle) || !Matches(windowUrl, _url))
                    return true;
                found = hwnd;
                url = windowUrl;
                return false;
            }, 0);
            foundUrl = url;
            return found;
        }

        private bool IsOfProcess(IntPtr hwnd)
        {
            if (string.IsNullOrEmpty(_processName))
                return true;
            int processId;
            Methods.GetWindowThreadProcessId(hwnd, out processId);
            try
            {
                using (Process process = Process.GetProcessById(processId))
                    return string.Compare(process.ProcessName, _processName, true) == 0;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// An empty criterion matches anything. Otherwise the value matches when it equals the criterion, ignoring
        /// case, or when the criterion, read as a pattern, matches it whole.
        /// </summary>
        private static bool Matches(string value, string criterion)
        {
            if (string.IsNullOrEmpty(criterion))
                return true;
            value = value ?? string.Empty;
            if (string.Compare(value, criterion, true) == 0)
                return true;
            try
            {
                return Regex.IsMatch(value, "^(?:" + criterion + ")$", RegexOptions.IgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
