using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// What is known of one top-level window: who owns it, its class, title and URL, whether it
    /// may be decorated, and whether a flow runs on it.
    /// </summary>
    public class StartingWindowInfo
    {
        public StartingWindowInfo(int handle)
        {
            WindowHandle = handle;
            IsIdle = true;
        }

        public int WindowHandle { get; private set; }
        public bool MonitorMe { get; set; }
        public string ProcessName { get; set; }
        public string ClassName { get; set; }
        public string WindowTitle { get; set; }
        public string URL { get; set; }
        public bool IsIdle { get; set; }

        internal StartingWindowInfo Copy()
        {
            return (StartingWindowInfo)MemberwiseClone();
        }
    }

    /// <summary>
    /// Tells which application definitions a window belongs to; the switch of the working window
    /// uses it too. A field left empty in the definition matches any window. The process is
    /// compared without case; class, title and URL match when equal without case or when the
    /// whole text matches them as a regular expression, as the wizard writes them (class
    /// alternatives such as "LFDesktop|LFDocFrame", RegularExpressionUtil's "https://host.*").
    /// Classes are compared without their per-run part (AutomationUIUtil.GetCanonicClassName).
    /// </summary>
    public class StartingWindowCriteria
    {
        private readonly StartingWindowInfo _window;

        public StartingWindowCriteria(StartingWindowInfo window)
        {
            _window = window;
        }

        public bool Match(CALDADORAppDef appDef)
        {
            return Same(appDef.ProcessName, _window.ProcessName)
                && Like(AutomationUIUtil.GetCanonicClassName(appDef.WindowClass), AutomationUIUtil.GetCanonicClassName(_window.ClassName))
                && Like(appDef.WindowTitle, _window.WindowTitle)
                && Like(appDef.URL, _window.URL);
        }

        private static bool Same(string expected, string actual)
        {
            return string.IsNullOrEmpty(expected) || string.Equals(expected, actual, StringComparison.OrdinalIgnoreCase);
        }

        private static bool Like(string pattern, string actual)
        {
            if (string.IsNullOrEmpty(pattern)) return true;
            if (actual == null) return false;
            if (string.Equals(pattern, actual, StringComparison.OrdinalIgnoreCase)) return true;
            try
            {
                return Regex.IsMatch(actual, "^(?:" + pattern + ")$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            }
            catch (ArgumentException)
            {
                // A plain title such as "Total (2)" that is no valid expression matches only itself.
                return false;
            }
        }
    }
}
