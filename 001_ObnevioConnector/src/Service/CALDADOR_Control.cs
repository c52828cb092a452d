using Obnevio.Connector.Models;
using Obnevio.RepositoryAccess;
using Accessibility;
using ClientAutomation;
using Obnevio.Connector.Lib;
using Obnevio.Connector.Utils;
using mshtml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Threading;
using TreeViewItem = System.Windows.Controls.TreeViewItem;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Holds per-analysis state. IEControlCache starts empty and a new tracker is created for every
    /// context.
    /// </summary>
    class ControlTreeContext
    {
        public ControlTreeContext()
        {
            IEControlCache = new Dictionary<IntPtr, mshtml.IHTMLDocument2>();
            Tracker = new ControlTreeTracker();
        }

        /// <summary>
        /// new statemachine -- no dependency on DFC
        /// </summary>
        public ControlTreeTracker Tracker { get; private set; }
        public IntPtr ContainerHandle { get; set; }
        public bool IsRuntime { get; set; }
        public AnalystMode Mode { get; set; }
        public CALDADORWindowType WindowType { get; set; }
        public string BrowserUrl { get; set; }

        /// <summary>
        /// the window that will be analyzed, which may not belong to the WindowType
        /// </summary>
        public AutomationElement AnalyzeRoot { get; set; }

        /// <summary>
        /// The top-level ancestor of container window. For embedded browser, it's a particular window of some browser,
        /// Either IE or Chrome.
        /// </summary>
        public AutomationElement RootWindow { get; set; }

        /// <summary>
        /// The process id of the root window
        /// </summary>
        public int ProcessId { get; set; }

        /// <summary>
        /// The Chrome remote debugger is used only when both conditions hold. A Chrome window in
        /// any other mode is not debugged remotely.
        /// </summary>
        public bool UseChromeRemoteDebugger
        {
            get
            {
                return this.WindowType == CALDADORWindowType.Chrome && this.Mode == AnalystMode.PreferWeb;
            }
        }

        public bool UseFirefoxRemoteDebugger
        {
            get
            {
                return this.WindowType == CALDADORWindowType.Mozilla && this.Mode == AnalystMode.PreferWeb;
            }
        }

        public CALDADORChromeClients ChromeClient { get; set; }

        /// <summary>
        /// Gets a value indicating whether the process is a desktop application. Desktop application is not supposed to
        /// show any browsing context.
        /// </summary>
        public bool IsDesktopApplication
        {
            get
            {
                // Every window type other than these four, including any enum value added later,
                // counts as a desktop application.
                return this.WindowType != CALDADORWindowType.Chrome && this.WindowType != CALDADORWindowType.IE &&
                    this.WindowType != CALDADORWindowType.JavaSwing && this.WindowType != CALDADORWindowType.Mozilla;
            }
        }

        public bool TryUseIEHTML
        {
            get
            {
                // This is true for every PreferWeb type except Mozilla, so Chrome windows also try
                // IE HTML extraction.
                return this.Mode == AnalystMode.PreferWeb && this.WindowType != CALDADORWindowType.Mozilla;
            }
        }

        /// <summary>
        /// Cache all the IHTMLDocument2 discovered in this set, key = windows handle
        /// </summary>
        public Dictionary<IntPtr, mshtml.IHTMLDocument2> IEControlCache { get; set; }

        /// <summary>
        /// Do IE extraction only if there's one web document
        /// </summary>
        /// <returns></returns>
        public bool HasIEControl()
        {
            // Returns true as soon as at least one document is cached.
            return this.IEControlCache.Count > 0;
        }
    }

/// <summary>
/// Abstract base for analyzed controls. The constants below name window classes and XML attribute
/// names shared by the concrete controls.
/// </summary>
abstract class Control
    {
        internal const string DefaultRuntimeId_Root = "lf";
        internal const string DefaultRuntimeId_Fake = "lf0";

        public abstract string Name
        {
            get;
        }

        //Get the children of current ctrl, don't include self
        public abstract Control[] ProcessChildren(ControlTreeContext context);

        public abstract void ToXml(XmlElement xmlElement, ControlTreeContext context);

        public abstract void PushValue(string value, PushDataPattern pattern, int windowHandle);

        #region Class

        internal const string Class_IE_Server = "Internet Explorer_Server";

        internal const string Class_FF_Window = "MozillaWindowClass";

        internal const string Class_IE_Window = "IEFrame";

        // https://msdn.microsoft.com/en-us/library/system.windows.automation.automationelement.classnameproperty.aspx
        internal const string Class_JSwing_Window = "SunAwtFrame";

        // https://msdn.microsoft.com/en-us/library/system.windows.automation.automationelement.classnameproperty.aspx
        internal const string Class_JSwing_Window_Alt = "SunAwtDialog";

        // https://msdn.microsoft.com/en-us/library/system.windows.automation.automationelement.classnameproperty.aspx
        internal const string Class_Chrome_Window = "Chrome_WidgetWin_1";

        // https://msdn.microsoft.com/en-us/library/ms186625.aspx
        internal const string Class_Edge_Window = "ApplicationFrameWindow";

        // https://msdn.microsoft.com/en-us/library/ms186625.aspx
        internal const string Class_Edge_Tab = "ApplicationFrameInputSinkWindow";

        internal const string Class_Chrome_Tab = "Chrome_RenderWidgetHostHWND";

        #endregion

        #region common

        internal const string Document_FF = "Document";

        internal const string Document_ControlType = "ControlType.Document";

        // 4/8/2009: override the ControlType and pretend everything is a document
        internal const string Document_Crome = "Document";

        internal const string Custom = "Custom";
        internal const string FrameWork_Winform = "WinForm";

        internal const string CALDADORStruct = "Token";
        internal const string CALDADORPrefix = "LFCIDX";
        internal const string LFCStruct = CALDADORStruct;
        internal const string LFCPrefix = CALDADORPrefix;

        #endregion

        #region attributes

        internal const string AttrStructure = "Structure";
        internal const string AttrSubStructure = "SubStructure";
        internal const string AttrAutomationId = "AutomationId";
        internal const string AttrDigest = "Digest";
        internal const string AttrClassName = "ClassName";
        internal const string AttrHierarchy = "Hierarchy";
        internal const string AttrName = "Name";
        internal const string AttrNativeWindowHandle = "NativeWindowHandle";
        internal const string AttrXPath = "XPath";
        internal const string AttrRuntimeId = "Id";
        internal const string AttrReferenceId = "RefId";
        internal const string AttrTextValue = "TV";
        internal const string AttrValueValue = "VV";
        internal const string AttrToggleValue = "TGV";
        internal const string AttrSelectionValue = "SV";
        internal const string AttrSelectionItemValue = "SIV";
        internal const string AttrLeft = "Left";
        internal const string AttrTop = "Top";
        internal const string AttrRight = "Right";
        internal const string AttrBottom = "Bottom";
        internal const string AttrSelector = "Selector";
        internal const string AttrChosenPattern = "ChosenPattern";

        #endregion

        internal const string FakeRuntimeIdFlag = "CALDADOR4C017B";

        /// <summary>
        /// Ok. The control may get a empty string for its value, but this method will returns "" if it happens
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Not null, can be empty string</returns>
        public static string GetCanonicValue(string value)
        {
            // Null and empty both come back as "", so callers never receive null from this
            // overload.
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            else
                return value;
        }

        /// <summary>
        /// Ok. The control may get a empty string for its value, but this method will returns "" if it happens
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Not null, can be empty string</returns>
        public static string GetCanonicValue(string[] values)
        {
            // Unlike the string overload, a null array returns null. An empty array joins to "",
            // and {"a","b"} becomes "a;b".
            if (values == null)
                return null;
            else
                return GetCanonicValue(String.Join(";", values));
        }

        /// <summary>
        /// You should:
        ///     1) Enclose the argument inside "" or '', depends on whether the parameter contains " or '
        ///     2) Use concat() if the parameter contains both '' and ""
        /// </summary>
        /// <remarks>
        /// You can hack around the problem by substituting the string that contains ".
        /// For example,
        /// SomeText%Contains(@"%"", @"""")
        /// </remarks>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string EscapeXpathString(string input)
        {
            // XPath 1.0 string literals have no escape character, so the quote style is chosen
            // from the content. Input must not be null. For example, abc becomes "abc", and a"b
            // becomes 'a"b'.
            if (!input.Contains("\""))
                return string.Format("\"{0}\"", input);
            if (!input.Contains("'"))
                return string.Format("'{0}'", input);
            // We try to use concat() retaining those plain " (to make will-matching possible)
            var builder = new StringBuilder("concat(");
            int lastPos = 0;
            int pos = input.IndexOf("\"");
            while (pos != -1)
            {
                // No comma goes before the first segment. After the first quote lastPos is always
                // greater than zero, so later segments are comma-separated.
                if (lastPos != 0)
                    builder.Append(",");
                builder.AppendFormat(@"""{0}"",'""'", input.Substring(lastPos, pos - lastPos));
                lastPos = pos = pos + 1;
                pos = input.IndexOf("\"", lastPos);
            }
            builder.AppendFormat(@",""{0}"")", input.Substring(lastPos));
            return builder.ToString();
        }

        internal const int FLAG_USE_AUTOMATION_FOR_IE = 0x1;

        public static Dispatcher MainThreadDispatcher;
    }
}
