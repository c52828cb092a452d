/*
 * Finds a visible top-level window whose process, class, title and URL match the step's
 * attributes, starting the step's program when no such window exists, and hands that window to the
 * flow as its working window. The constructor reads the step's attributes into two criteria:
 * _window holds all four values, while _owner holds only process and class. FindWindow tests
 * _owner first, so title and URL are queried only for windows that already pass that test. Execute
 * polls FindWindow every half second and then waits for the window to report Ready. A single
 * deadline, set before any launch, covers launching, finding and the readiness wait.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Makes the top-level window of the step the working window of the flow: the first visible window of the
    /// process whose class, URL (browsers) or title match. When there is none and the step names a program, the
    /// program is started. The window must be found, and be ready, within the step's timeout (milliseconds).
    /// The window is matched as an application definition's window is (StartingWindowCriteria).
    /// </summary>
    internal class SwitchWorkingWindow : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.SwitchWorkingWindow");
        private const int DefaultTimeout = 30000;

        private readonly CALDADORAppDef _window = new CALDADORAppDef();
        private readonly CALDADORAppDef _owner;
        private string _program, _arguments;
        private bool _preferWeb;
        /// <summary>
        /// Used when the step has no TimeOut attribute. At 30000 ms, the search loop makes about 60
        /// polls of 500 ms each.
        /// </summary>
        private int _timeout = DefaultTimeout;

        public SwitchWorkingWindow(LFCStepDef workerDef)
        {
            // Attributes are matched by exact name, and names not listed here are ignored. If a
            // name repeats, the later value wins. A TimeOut value that is not a number makes
            // Convert.ToInt32 throw from the constructor.
            foreach (LFCAttributeDef attr in workerDef.Attributes)
            {
                if (attr.Name == BuiltInConstant.ProcessName)
                    _window.ProcessName = attr.Value;
                else if (attr.Name == BuiltInConstant.Url)
                    _window.URL = attr.Value;
                else if (attr.Name == BuiltInConstant.WindowTitle)
                    _window.WindowTitle = attr.Value;
                else if (attr.Name == BuiltInConstant.WindowClass)
                    _window.WindowClass = attr.Value;
                else if (attr.Name == BuiltInConstant.PreferWeb)
                    _preferWeb = string.Compare(attr.Value, "True", true) == 0;
                else if (attr.Name == BuiltInConstant.Program)
                    _program = attr.Value;
                else if (attr.Name == BuiltInConstant.Arguments)
                    _arguments = attr.Value;
                else if (attr.Name == BuiltInConstant.TimeOut)
                    _timeout = Convert.ToInt32(attr.Value);
            }
            // Process and class are known without asking the window for its title and URL.
            _owner = new CALDADORAppDef { ProcessName = _window.ProcessName, WindowClass = _window.WindowClass };
        }

        public string WorkName
        {
            get { return null; }
        }

        public bool Execute(FlowContext context)
        {
            // The deadline is taken before the program is started, so the time the launch takes
            // also counts against the timeout.
            DateTime deadline = DateTime.Now.AddMilliseconds(_timeout);
            string url;
            int hwnd = FindWindow(out url);
            bool launched = false;
            // The program is started only when the first search finds nothing. Tokens in the
            // program and its arguments are replaced from the flow context, and the Process object
            // is disposed at once, since only its window is used afterwards.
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
            // The error names what was looked for, checked in this order: the launched program
            // first, then the URL, then the process name.
            if (hwnd == 0)
            {
                if (launched)
                    throw new LFCServiceException(CALDADORServiceErrorCode.SwitchingWindowNotLaunch, _program);
                if (!string.IsNullOrEmpty(_window.URL))
                    throw new LFCServiceException(CALDADORServiceErrorCode.SwitchingWindowWithUrlNotFound, _window.URL);
                throw new LFCServiceException(CALDADORServiceErrorCode.SwitchingWindowNotFound, _window.ProcessName);
            }
            // This wait is skipped when there is no state provider. If the deadline passes while
            // the window is still not Ready, the loop ends without an error and the window is used
            // anyway.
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

        /// <summary>
        /// The sleep comes before the termination check, so a terminated flow ends within about
        /// half a second with USER_INTERRUPTED.
        /// </summary>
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
            // Returning true lets EnumWindows go on to the next window. Returning false stops it
            // at the first window that matches, so later matches are never seen.
            Methods.EnumWindows((hwnd, lParam) =>
            {
                IntPtr handle = new IntPtr(hwnd);
                if (!Methods.IsWindowVisible(handle))
                    return true;
                // The 256-character buffer holds a class name of up to 255 characters.
                StringBuilder className = new StringBuilder(256);
                Methods.GetClassName(handle, className, className.Capacity);
                StartingWindowInfo window = new StartingWindowInfo(hwnd) { ProcessName = ProcessNameOf(handle), ClassName = className.ToString() };
                StartingWindowCriteria criteria = new StartingWindowCriteria(window);
                if (!criteria.Match(_owner))
                    return true;
                string title, windowUrl;
                LoadWindowTokens.QueryWindowInfo(hwnd, out title, out windowUrl);
                window.WindowTitle = title;
                window.URL = windowUrl;
                if (!criteria.Match(_window))
                    return true;
                found = hwnd;
                url = windowUrl;
                return false;
            }, 0);
            foundUrl = url;
            return found;
        }

        /// <summary>
        /// Returns null when no process with that id is running any more, because GetProcessById
        /// then throws ArgumentException.
        /// </summary>
        private static string ProcessNameOf(IntPtr hwnd)
        {
            int processId;
            Methods.GetWindowThreadProcessId(hwnd, out processId);
            try
            {
                using (Process process = Process.GetProcessById(processId))
                    return process.ProcessName;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
