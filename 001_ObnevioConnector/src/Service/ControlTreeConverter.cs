/*
 * Converts the UI Automation tree of a desktop window into an XmlDocument. PreProcessingRoot reads
 * the window behind a handle and refuses windows that are blocked, closing, or still unresponsive
 * after a wait. It then classifies the window from its framework id and class name, and records in
 * a ControlTreeContext the element to analyze, such as a Firefox tab, the IE document view or the
 * whole window. Execute writes the root element and walks children through
 * Control.ProcessChildren, appending one XML element per named child and keeping the context's
 * tracker informed via OnControl, StepInto and StepOut. A final pass sets each selection
 * container's SV attribute from its selected children. Static helpers turn runtime ids into
 * comma-separated text and back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using Obnevio.Connector.Utils;
using System.Xml;

using Obnevio.Connector.JABProxy;

namespace Obnevio.Connector.Service
{
    internal class ControlTreeConverter
    {
        /// <summary>
        /// Handlers return false to stop the walk. The check runs before each element and again
        /// before each child.
        /// </summary>
        public delegate bool ProcessControlHandler();

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ControlTreeConverter");

        /// <summary>
        /// Copied into ControlTreeContext.IsRuntime on every Execute call, overriding whatever
        /// value the context held.
        /// </summary>
        private bool _isRuntime;

        public ControlTreeConverter(bool isRuntime)
        {
            _isRuntime = isRuntime;
        }

        /// <summary>
        /// Optional; with no handler attached the walk runs to the end. With several handlers, only
        /// the last one's return value counts, as for any multicast delegate that returns a result.
        /// </summary>
        public event ProcessControlHandler OnProcessingControl;

        /// <summary>
        /// Uses context.Tracker and context.WindowType, so the context is normally the one
        /// PreProcessingRoot returned. A null root throws RootElementEmpty before the context is
        /// touched.
        /// </summary>
        public XmlDocument Execute(AutomationElement root, ControlTreeContext context,string rootElementName="Root")
        {
            if (root == null) throw new CALDADORServiceException(CALDADORServiceErrorCode.RootElementEmpty);
            context.IsRuntime = this._isRuntime;
            //
            // Construct a node for root element
            //
            log.Info("start");
            ControlOfAutomationElement rootElement = new ControlOfAutomationElement(root, "lf");
            rootElement.InitializeInfo(rootElementName);
            XmlDocument xmlDoc = new XmlDocument();
                // The document starts as a single empty element named after rootElement.Name.
                // LoadXml throws if that name is not a valid XML name.
                xmlDoc.LoadXml(string.Format("<{0}></{0}>", rootElement.Name));
            // load values
            rootElement.InitializeValues(context, false, false);
            // set attributes
            rootElement.ToXml(xmlDoc.DocumentElement, context);
            // Only the OnControl call below depends on TrackerEnabled; the branch that chooses the
            // walk always runs.
            if (context.Tracker.TrackerEnabled)
                context.Tracker.OnControl(rootElement);
                // recursive process
                if (context.WindowType == CALDADORWindowType.Chrome)
                {
                    // Chrome trees drop children named "Custom" at the first level only. Below
                    // that level, ChromeRecursiveProcess hands off to RecursiveProcess.
                    this.ChromeRecursiveProcess(xmlDoc.DocumentElement, rootElement, context);
                }
                else
        {
                    this.RecursiveProcess(xmlDoc.DocumentElement, rootElement, context);
               }
                // format selection control element
                this.FormatSelectionElements(xmlDoc);
                log.Info("end");
                // If the OnProcessingControl handler stopped the walk, the partial tree is still
                // formatted and returned.
                return xmlDoc;
      
        }

        /// <summary>
        /// Classifies a window the same way PreProcessingRoot does, but without checking its state
        /// or searching for a tab. Any failure to read the element, including a handle with no
        /// element, becomes WindowNotSpecified with the cause attached.
        /// </summary>
        public CALDADORWindowType RetrieveWindowType(IntPtr rootHandle)
        {
            string className=null;
            string frameworkId = null;
            try
            {
                AutomationElement rootElement = AutomationUIUtil.FromHandle(rootHandle);
                if (rootElement == null) throw new InvalidOperationException();
                className = rootElement.Current.ClassName;
                frameworkId = rootElement.Current.FrameworkId;
            }
            catch (Exception ex)
            {
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowNotSpecified, ex);
            }
            // The WinForm framework test comes first, so a WinForms window is classed as Winform
            // whatever its class name. Comparisons ignore case, and a null class name or framework
            // id matches nothing and ends in Normal.
            if (string.Compare(frameworkId, "WinForm", true) == 0)
                return CALDADORWindowType.Winform;
            else if (string.Compare(className, "MozillaWindowClass", true) == 0)
                return CALDADORWindowType.Mozilla;
            else if (string.Compare(className, "IEFrame", true) == 0)
                return CALDADORWindowType.IE;
            else if (string.Compare(className, "SunAwtFrame", true) == 0||
                string.Compare(className,"SunAwtDialog",true)==0)
                return CALDADORWindowType.JavaSwing;
            else if (string.Compare(className, "Chrome_WidgetWin_1", true) == 0)
                return CALDADORWindowType.Chrome;
            else
                return CALDADORWindowType.Normal;
        }

        /// <summary>
        /// Validates the window state, then chooses the element to analyze (AnalyzeRoot) by window
        /// kind. Throws CALDADORServiceException when the window is blocked, closing, unresponsive,
        /// or when no browser tab element is found.
        /// </summary>
        public ControlTreeContext PreProcessingRoot(IntPtr rootHandle, AnalystMode mode)
        {
            ControlTreeContext context = new ControlTreeContext();
            string className = null;
            string frameworkId = null;
            // Defaults to ready, so a window that exposes no WindowPattern passes the state
            // checks.
            System.Windows.Automation.WindowInteractionState state = System.Windows.Automation.WindowInteractionState.ReadyForUserInteraction;
            try
            {
                AutomationElement rootElement = AutomationUIUtil.FromHandle(rootHandle);
                if (rootElement == null) throw new InvalidOperationException();
                    context.RootWindow = rootElement;
                    // ProcessId is used later to pick the Chrome client type.
                    context.ProcessId = rootElement.Current.ProcessId;
                className = rootElement.Current.ClassName;
                    frameworkId = rootElement.Current.FrameworkId;
                    System.Windows.Automation.WindowPattern p =
                        AutomationUIUtil.SafeGetPattern(rootElement, System.Windows.Automation.WindowPattern.Pattern) as
                        System.Windows.Automation.WindowPattern;
                    if (p != null)
                        state = p.Current.WindowInteractionState;
            }
            catch (Exception ex)
            {
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowNotSpecified, ex);
            }

            // Blocked and closing windows fail at once. A not-responding window is waited on
            // through WaitForWindowResponding, and fails only if the state returned is still
            // blocked, closing or not responding; any other state continues.
            switch (state)
            {
                case
                    System.Windows.Automation.WindowInteractionState.BlockedByModalWindow:
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
                case System.Windows.Automation.WindowInteractionState.Closing:
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowIsClosing);
                case System.Windows.Automation.WindowInteractionState.NotResponding:
                    {
                        switch (AutomationUIUtil.WaitForWindowResponding(context.RootWindow))
                        {
                            case System.Windows.Automation.WindowInteractionState.BlockedByModalWindow:
                                throw new CALDADORServiceException(CALDADORServiceErrorCode.BlockedByModalWindow);
                            case System.Windows.Automation.WindowInteractionState.Closing:
                                throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowIsClosing);
                            case System.Windows.Automation.WindowInteractionState.NotResponding:
                                throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowNoResponding);
                        }
                        break;
                    }
            }

            if (string.Compare(frameworkId, "WinForm", true) == 0)
            {
                context.AnalyzeRoot = context.RootWindow;
                context.WindowType = CALDADORWindowType.Winform;
                context.Mode = mode;
                return context;
            }
            else if (string.Compare(className, "MozillaWindowClass", true) == 0)
            {
                // In Automation mode the window is searched breadth-first for the tab content. Any
                // other mode analyzes the whole window.
                if (mode == AnalystMode.Automation)
                {
                    Queue<AutomationElement> container = new Queue<AutomationElement>();
                    container.Enqueue(context.RootWindow);
                    while (container.Count > 0)
                    {
                        AutomationElement e = container.Dequeue();
                        Rect boundingRect = Rect.Empty;
                        // If the element disappears, controlType stays 0 and the box stays empty,
                        // so neither test below matches and only its children are queued.
                        int controlType = 0;
                        try
                        {
                            boundingRect = e.Current.BoundingRectangle;
                            controlType = e.Current.ControlType.Id;
                        }
                        catch (ElementNotAvailableException)
                        {

                        }
                        string url = "";
                        // An element of control type 50032 with a box wider and taller than 0.1 is
                        // taken only if its value equals, by case-sensitive comparison, the URL
                        // that GetFirefoxUrl reads from the root window.
                        if ((controlType == 50032 && !boundingRect.IsEmpty && boundingRect.Width > 0.1 &&
                             boundingRect.Height > 0.1))
                        {
                            bool valuePatternAvailable = (bool) e.GetCurrentPropertyValue(AutomationElement.IsValuePatternAvailableProperty);
                            if (valuePatternAvailable)
                            {
                                url = (string)e.GetCurrentPropertyValue(ValuePatternIdentifiers.ValueProperty);
                                AutomationElement rootElement = AutomationUIUtil.FromHandle(rootHandle);
                                string realUrl = AutomationUIUtil.GetFirefoxUrl(rootElement);
                                if (string.Compare(url, realUrl) == 0)
                                {
                                    context.AnalyzeRoot = e;
                                    context.Mode = mode;
                                    context.WindowType = CALDADORWindowType.Mozilla;
                                    return context;
                                }
                            }
                        }
                        if ((controlType == 50030 || controlType == 50033) &&
                            (!boundingRect.IsEmpty && boundingRect.Width > 0.1 && boundingRect.Height > 0.1))
                        {
                            bool valuePatternAvailable = (bool)e.GetCurrentPropertyValue(AutomationElement.IsValuePatternAvailableProperty);

                            if (valuePatternAvailable)
                            {
                                url = (string)e.GetCurrentPropertyValue(ValuePatternIdentifiers.ValueProperty);
                            }
                            if (!string.IsNullOrEmpty(url))
                            {
                                Uri uri = new Uri(url);
                                if (uri.Scheme == "chrome")
                                {
                                    continue;
                                }
                            }
                            context.AnalyzeRoot = e;
                            context.Mode = mode;
                            context.WindowType = CALDADORWindowType.Mozilla;
                            return context;
                        }

                        // Queuing children only after the checks makes the search breadth-first,
                        // so the shallowest match wins.
                        AutomationElement child = AutomationUIUtil.SafeFirstChild(e);
                        while (child != null)
                        {
                            container.Enqueue(child);
                            child = AutomationUIUtil.SafeNextSibling(child);
                        }
                    }

                }
                else
                {
                    context.AnalyzeRoot = context.RootWindow;
                    context.Mode = mode;
                    context.WindowType = CALDADORWindowType.Mozilla;
                    return context;
                }
                // Reached only in Automation mode, when the queue empties without a match.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.FailGetFirefoxTab);
            }
            else if (string.Compare(className, "IEFrame", true) == 0)
            {
                // Breadth-first search for the element of class "Shell DocObject View". On the
                // way, each "Frame Tab" element's native handle overwrites ContainerHandle, so the
                // last one dequeued before the match is kept.
                Queue<AutomationElement> container = new Queue<AutomationElement>();
                container.Enqueue(context.RootWindow);
                while (container.Count > 0)
                {
                    AutomationElement e = container.Dequeue();
                    // Stays empty if the element vanished, so it matches neither class below.
                    String cname="";
                    try
                    {
                        string name = e.Current.Name;
                        log.DebugFormat("pre processing element {0}", name);
                        cname = e.Current.ClassName;
                    }
                    catch (ElementNotAvailableException)
                    { 
                        log.Error("cannot get element info");
                    }
                    if (string.Compare(cname, "Frame Tab", true) == 0)
                    {//tab
                        try
                        {
                            context.ContainerHandle = new IntPtr(e.Current.NativeWindowHandle);
                        }
                        catch (ElementNotAvailableException)
                        { }
                    }
                    if (string.Compare(cname, "Shell DocObject View", true) == 0)
                    {
                        context.AnalyzeRoot = e;
                        context.Mode = mode;
                        context.WindowType = CALDADORWindowType.IE;
                        return context;
                    }
                    AutomationElement child = AutomationUIUtil.SafeFirstChild(e);
                    while (child != null)
                    {
                        container.Enqueue(child);
                        child = AutomationUIUtil.SafeNextSibling(child);
                    }

                }
                // Thrown when no document view is found anywhere under the window.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.FailGetIETab);
            }
            else if(string.Compare(className, "SunAwtFrame", true) == 0||
                string.Compare(className,"SunAwtDialog",true)==0)
            {
             

                // Java windows need InitializeJavaWindow to succeed. Otherwise FailInitializeJAB
                // is thrown with the JAB setup help URL as its only parameter.
                if (!UIAutomationClientSideProviders.InitializeJavaWindow(rootHandle))
                {
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.FailInitializeJAB,
                                                      new string[]
                                                          {
                                                              OnlineHelpUtil.ConstructHelpUrl(
                                                                  OnlineHelpPage.
                                                                      JABPreConfiguration)
                                                          });
                }
                context.AnalyzeRoot = context.RootWindow;
                    context.Mode = mode;
                // Java windows use the top-level handle itself as the container handle.
                context.ContainerHandle = rootHandle;
                    context.WindowType = CALDADORWindowType.JavaSwing;
                    return context;
            }
            else if (string.Compare(className, "Chrome_WidgetWin_1", true) == 0)
            {
                context.Mode = mode;
                if (mode == AnalystMode.Automation)
                {
                    //register event to gen tree
                    ChromeAssistiveTechEventHooker eh =
                        new ChromeAssistiveTechEventHooker();
                    // In Automation mode the hooker is started on the window and RootWindow is
                    // then read again from the handle. The URL and analysis below use that fresh
                    // element.
                    eh.Start(rootHandle);
                    context.RootWindow = AutomationElement.FromHandle
                        (rootHandle) ;
                }

                context.AnalyzeRoot = context.RootWindow;
                // The URL and Chrome client type are recorded for the caller. The client type is
                // looked up by the process id saved above.
                context.BrowserUrl = AutomationUIUtil.GetChromeUrl(context.RootWindow);
                context.WindowType = CALDADORWindowType.Chrome;
                context.ChromeClient=ProcessInfoHelper.GetChromeClientType(context.ProcessId);


                return context;
            }
            else
            {
                // Any other window is analyzed whole, with type Normal.
                context.AnalyzeRoot = context.RootWindow;
                context.WindowType = CALDADORWindowType.Normal;
                context.Mode = mode;
                return context;
            }

        }

        #region Runtime Id

        /// <summary>
        /// Joins the ids with commas using invariant XmlConvert formatting, so {42, 7, 1} becomes
        /// "42,7,1". A null or empty array gives an empty string.
        /// </summary>
        public static string ConvertRuntimeId(int[] id)
        {
            if (id == null) return "";
              StringBuilder builder = new StringBuilder();
            foreach (int i in id)
            {
                if (builder.Length != 0) builder.Append(",");
                builder.Append(XmlConvert.ToString(i));
            }
            return builder.ToString();
             
        }

        /// <summary>
        /// Reads the element's RuntimeIdProperty and formats it with the overload above.
        /// </summary>
        public static string ConvertRuntimeId(AutomationElement element)
        {
            int[] id = (int[])element.GetCurrentPropertyValue(AutomationElement.RuntimeIdProperty);
            return ConvertRuntimeId(id);

        }
        
        /// <summary>
        /// Reverses the text form stored in the element's Id attribute, so "42,7,1" becomes {42, 7,
        /// 1}. Each piece is parsed with the invariant culture.
        /// </summary>
        public static int[] ConvertRuntimeId(XmlElement element)
        {
       
            string value = element.GetAttribute("Id");
            if (value == null) return null;
            string[] s = value.Split(new char[] { ',' });
            int[] id = new int[s.Length];
            for (int i = 0; i < s.Length; i++)
                id[i] = int.Parse(s[i],CultureInfo.InvariantCulture);
            return id;
        }

        #endregion

        /// <summary>
        /// Does the same walk as RecursiveProcess for one level, but also drops children named
        /// "Custom" in any case. Each kept child is then walked by RecursiveProcess, so this filter
        /// applies only here.
        /// </summary>
        private void ChromeRecursiveProcess( XmlElement xmlNode,Control element, ControlTreeContext context)
        {
            if (OnProcessingControl != null && !OnProcessingControl())
                return;
            // Children are produced before this element's ToXml call. The tracker's StepInto and
            // StepOut bracket the loop over them.
            Control[] children = element.ProcessChildren(context);

            element.ToXml(xmlNode, context);
            if (context.Tracker.TrackerEnabled)
                context.Tracker.StepInto();
            foreach (Control child in children)
            {
                if (OnProcessingControl != null && !OnProcessingControl())
                    return;
                //remove control without name
                if (string.IsNullOrEmpty(child.Name))
                {
                    continue;
                }
                if (string.Compare(child.Name, "Custom", true) == 0)
                {
                    continue;
                }
                
                // Each kept child becomes an XML element of the same name, appended before the
                // tracker sees it. A child whose subtree the tracker skips still appears, but
                // without attributes or children.
                XmlElement childNode = xmlNode.OwnerDocument.CreateElement(child.Name);
                // append
                xmlNode.AppendChild(childNode);
                if (context.Tracker.TrackerEnabled)
                {
                    if ((context.Tracker.OnControl(child) & ControlTreeTrackOption.SkipChildren ) !=0 )
                    {
                        continue;
                    }
                }
                this.RecursiveProcess(childNode, child, context);
            }
            if (context.Tracker.TrackerEnabled)
                context.Tracker.StepOut();
            return;


        }

        /// <summary>
        /// Depth-first walk. A false return from OnProcessingControl ends this level at once, and
        /// each caller's loop checks the handler again before its next child.
        /// </summary>
        private void RecursiveProcess(XmlElement xmlNode, Control element, ControlTreeContext context)
        {
            if (OnProcessingControl != null && !OnProcessingControl())
                return;
            Control[] children = element.ProcessChildren(context);

            element.ToXml(xmlNode, context);
            if (context.Tracker.TrackerEnabled)
                context.Tracker.StepInto();
            foreach (Control child in children)
            {
                if (OnProcessingControl != null && !OnProcessingControl())
                    return;
                //remove control without name
                if (string.IsNullOrEmpty(child.Name))
                {
                    // A child with no name is dropped together with its subtree, since it never
                    // gets an XML element or a recursive call.
                    continue;
                }
                XmlElement childNode = xmlNode.OwnerDocument.CreateElement(child.Name);
                // append
                xmlNode.AppendChild(childNode);
                if (context.Tracker.TrackerEnabled)
                {
                    if ((context.Tracker.OnControl(child) & ControlTreeTrackOption.SkipChildren) != 0)
                    {
                        continue;
                    }
                }
                this.RecursiveProcess(childNode, child, context);
            }
            if (context.Tracker.TrackerEnabled)
                context.Tracker.StepOut();
            return;
        }
        /// <summary>
        /// Finds every element that has an SIV attribute and collects each distinct parent whose SV
        /// is empty or absent. For each such parent, children whose SIV equals "True" supply their
        /// TV, or Name when TV is empty. Control.GetCanonicValue of those values becomes the
        /// parent's SV. For example, children A (SIV="True", TV="x"), B (SIV="False") and C
        /// (SIV="True", Name="C") give ["x", "C"].
        /// </summary>
        private void FormatSelectionElements(XmlDocument xmlDoc)
        {
            string sourceXpath  = string.Format("//*[@{0}]", "SIV");
            string classFilter = string.Format("child::*[@{0}=\"True\"]", "SIV");
               XmlNodeList nl = xmlDoc.SelectNodes(sourceXpath);
              List<XmlElement> uniqueList = new List<XmlElement>();
            foreach (XmlElement item in nl)
            {
                XmlElement parentNode = item.ParentNode as XmlElement;
                // Contains keeps each parent once, even when several children carry SIV. A parent
                // with no "True" children still gets an SV built from an empty array.
                if (parentNode != null && !uniqueList.Contains(parentNode))
                {
                    string v=parentNode.GetAttribute("SV");
                    //if the parent node has canonic value then don't do it
                    if (string.IsNullOrEmpty  (v))
                    uniqueList.Add(parentNode);
                }
            }
            foreach (XmlElement ele in uniqueList)
            {
                // collect
                XmlNodeList items = ele.SelectNodes(classFilter);
                string[] selectedValue = new string[items.Count];
                for (int i = 0; i < items.Count; i++)
                {
                    XmlElement child = items[i] as XmlElement;
                    if (child != null)
                    {
                        string v=child.GetAttribute ("TV");
                        if (string.IsNullOrEmpty(v ))
                            v=child.GetAttribute("Name");
                       selectedValue[i]=v;
                    }
                }
                ele.SetAttribute("SV", Control.GetCanonicValue(selectedValue));
            }
        }
    }
}
