/*
 * Fills controls in the working window with values from a step definition. Each element of the
 * step becomes a mapping that holds a control path, a value with tokens, a push pattern, optional
 * JavaScript and an error flag. Execute builds the window's control tree with a
 * ControlTreeTracker, which hands the controls found at the mapping paths to a store. It then
 * substitutes tokens into all values and pushes each mapping in order through JavaScript, an Enter
 * keystroke or the stored control. A failing mapping stops the step only when it reports errors or
 * the flow was terminated.
 */
using System;
using System.Collections.Generic;
using Obnevio.Connector.Models;
using System.Xml;
using Obnevio.Connector.Utils;
using System.Text;
using System.Threading;
using System.Windows;
using System.Globalization;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Handles the PushDataToControl steps in the definition file
    /// </summary>
    internal class PushDataToControl : ControlWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.PushDataToControl");

        /// <summary>
        /// Step definition whose elements InitializeMappings turns into mappings.
        /// </summary>
        private CALDADORStepDef _stepDef;
        /// <summary>
        /// Guards InitializeMappings so the list is built once per instance; the Chrome fallback
        /// clears it so that it is rebuilt.
        /// </summary>
        private bool _mappingInitialized;
        private List<PushDataMapping> _dataMappings;

        public PushDataToControl(CALDADORStepDef stepDef)
        {
            _stepDef = stepDef;
            _mappingInitialized = false;
            _dataMappings = new List<PushDataMapping>();
        }

        public override string WorkName
        {
            get { return Properties.Resources.STR_PUSHING_DATA_TO_CONTROL; }
        }

        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            int windowHandle = context.WorkingWindow;
            // Handle 0 is treated as no window and stops the step before any tree is built.
            if (windowHandle == 0)
            {
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowNotSpecified);
            }

            log.InfoFormat("working window {0}", windowHandle);

            StoreOfPushDataControl ctlStore = new StoreOfPushDataControl();

            XmlDocument xmlDoc = null;

            ControlTreeConverter treeConverter = new ControlTreeConverter(true);
            // The handler reports false for each further control once the flow is
            // force-terminated.
            treeConverter.OnProcessingControl +=
                delegate { return !context.IsForceTerminated; };

            AnalystMode mode = (context.PreferWeb) ?
                    AnalystMode.WebChild : AnalystMode.Automation;
            ControlTreeContext treeContext =
                treeConverter.PreProcessingRoot(new IntPtr(windowHandle), mode);

            //initilize the tracker
            treeContext.Tracker.Initilize(this.CollectXPath(), ctlStore);

            // The window type recorded here later decides how JavaScript mappings are run.
            context.BrowserUrl = treeContext.BrowserUrl;
            context.WorkingWindowType = treeContext.WindowType;

            xmlDoc = treeConverter.Execute(treeContext.AnalyzeRoot, treeContext);

            if (treeContext.WindowType == CALDADORWindowType.Chrome)
            {
                // sometimes Chrome doesn't provide right Web access
                XmlNode documentNode = xmlDoc.SelectSingleNode("//Document");

                // A Chrome walk that yields no Document node, or an empty one, is redone in
                // Automation mode with a fresh tree context, store and mapping list.
                if (documentNode == null ||
                    documentNode.ChildNodes.Count == 0)
                {
                    // force web control tree analysis failed
                    // we use automation method
                    treeContext = treeConverter.PreProcessingRoot(new IntPtr(windowHandle), AnalystMode.Automation);
                    
                    // reset data mappings
                    _mappingInitialized = false;
                    _dataMappings.Clear();
                    ctlStore = new StoreOfPushDataControl();

                    //initilize the tracker
                    treeContext.Tracker.Initilize(this.CollectXPath(), ctlStore);

                    xmlDoc = treeConverter.Execute(treeContext.AnalyzeRoot, treeContext);
                }
            }

            TokenUtility tokenUtility = new TokenUtility(context, false);

            // Returns at once when CollectXPath has already built the mappings.
            this.InitializeMappings();

            //substitute tokens
            foreach (PushDataMapping mapping in this._dataMappings)
            {
                // All values are substituted before any push, so a failing substitution stops the
                // step before any control has changed.
                mapping.ValueToPush = tokenUtility.SubstituteTokens(mapping.Value, true);
            }

            //push values to controls
            foreach (PushDataMapping mapping in this._dataMappings)
            {
                IDisposable niWorkItem = null;
                try
                {
                    // Polls every 200 ms until the context grants a non-interactive task. A
                    // termination found while waiting throws ActionTerminated, which the general
                    // catch below rethrows because IsForceTerminated is then true.
                    while (!context.BeginNonInteractiveTask(out niWorkItem))
                    {
                        Thread.Sleep(200);

                        if (context.IsForceTerminated)
                        {
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.ActionTerminated);
                        }
                    }
                    // The work item is disposed after each mapping, so the grant is requested
                    // again for the next one.
                    using (niWorkItem)
                    {
                        // JavaScript mappings call the configured function with the escaped value.
                        // Chrome and Firefox windows run it through their own helpers; any other
                        // window needs the element at the mapping path to be an Internet
                        // Explorer_Server control with a numeric NativeWindowHandle.
                        if (mapping.Pattern == PushDataPattern.Javascript)
                        {
                            if (!String.IsNullOrEmpty(mapping.GetJavascript()))
                            {
                                if (context.WorkingWindowType == CALDADORWindowType.Chrome)
                                {
                                    this.EvaluateChromeScript(context, mapping.GetJavascript());
                                }
                                else if(context.WorkingWindowType == CALDADORWindowType.Mozilla)
                                {
                                    this.EvaluateFirefoxScript(context, mapping.GetJavascript());
                                }
                                else
                                {
                                    // Here the mapping path is used as an XPath into the converted
                                    // tree document, not as a key into the store.
                                    XmlElement element = xmlDoc.SelectSingleNode(mapping.Path) as XmlElement;
                                    if (element == null)
                                    {
                                        throw new PushDataException(PushDataException.Error_Code_CanNotFindThePath_20069);
                                    }

                                    string className = element.GetAttribute("ClassName");
                                    // The class name comparison ignores case; another class, a
                                    // missing element or an unparsable handle all fail with the
                                    // path-not-found error.
                                    if(String.Compare(className,"Internet Explorer_Server",true) ==0)
                                    {
                                        string strHwnd = element.GetAttribute("NativeWindowHandle");
                                        int hwnd = 0;
                                        if (int.TryParse(strHwnd,NumberStyles.Any,CultureInfo.InvariantCulture,out hwnd))
                                        {
                                            ControlWork.RunJavascript(context, hwnd, mapping.GetJavascript());
                                        }
                                        else {
                                            throw new PushDataException(PushDataException.Error_Code_CanNotFindThePath_20069);
                                        }
                                    } else {
                                        throw new PushDataException(PushDataException.Error_Code_CanNotFindThePath_20069);
                                    }
                                }
                            }
                        }
                        else if (mapping.Pattern == PushDataPattern.Keyboard && mapping.Value == "1" && mapping.Name == Convert.ToString(PushDataPattern.Keyboard))
                        {
                            // Two very close (< 20ms) SendKeys with the same keystroke would only last one time, not twice!
                            System.Threading.Thread.Sleep(20);
                            // Only a Keyboard mapping whose value is "1" and whose hint is the
                            // text Keyboard sends Enter; other Keyboard mappings fall through to
                            // the store like any other pattern.
                            Utils.SendKeyUtil.SendKey("{ENTER}", context.WorkingWindow);
                        }
                        else
                        {
                            // pushdata
                            ctlStore.PutValue(mapping.Path, mapping.ValueToPush, mapping.Pattern, context.WorkingWindow);
                        }

                        log.Info("push data succeeds");
                    }
                }
                catch (PushDataException ex)
                {
                    // ReportError is false when the element set IgnoreError, so the failure is
                    // only logged and the loop goes on. The CALDADORServiceException thrown below
                    // is not caught by the next catch clause, since catch clauses of one try do
                    // not cover each other.
                    log.ErrorFormat("push data error: {0}", ex.ErrorCode);
                    if (mapping.ReportError)
                    {
                        // the exception is handled through Workflow error handling
                        throw new CALDADORServiceException(ex.ErrorCode, mapping.Name);
                    }
                }
                catch (Exception ex)
                {
                    // Any other failure is logged. With ReportError set, or once the flow is
                    // force-terminated, it propagates unchanged; otherwise the remaining mappings
                    // are still pushed.
                    log.Error("fail to push data", ex);

                    // push data returns false, always fail this step
                    if (mapping.ReportError || context.IsForceTerminated)
                    {
                        throw;
                    }
                }

            }

            AutomationUIUtil.GCCollect();

            log.Info("end");
            // Returns true even when mappings marked to ignore errors failed, unless the flow was
            // force-terminated.
            return true;
        }

        private string[] CollectXPath()
        {
            this.InitializeMappings();
            // Paths come out in mapping order. Elements without a Condition attribute never became
            // mappings, so every path here is non-empty; duplicates are passed on as they are.
            return System.Linq.Enumerable.ToArray(
                System.Linq.Enumerable.Select(this._dataMappings, r => r.Path));
        }

        private void InitializeMappings()
        {
            // Later runs reuse the first list; only the Chrome fallback in Execute resets it.
            if (this._mappingInitialized) return;

            foreach (CALDADORElementDef element in _stepDef.Elements)
            {
                string path = null;
                string value = "";
                string name = "";
                string pattern = "";
                string javascript = "";
                // Errors are reported unless the element says otherwise.
                bool reportError = true;
                // If an attribute name repeats, its last value wins.
                foreach (CALDADORAttributeDef attr in element.Attributes)
                {
                    if (attr.Name == BuiltInConstant.Condition)
                    {
                        path = attr.Value;
                    }
                    else if (attr.Name == BuiltInConstant.FillValue)
                    {
                        value = attr.Value;
                    }
                    else if (attr.Name == BuiltInConstant.Hint)
                    {
                        name = attr.Value;
                    }
                    else if (attr.Name == BuiltInConstant.IgnoreError)
                    {
                        // XmlConvert.ToBoolean accepts only true, false, 1 and 0, allowing
                        // surrounding whitespace, and throws FormatException for anything else,
                        // which ends mapping setup.
                        reportError = !XmlConvert.ToBoolean(attr.Value);
                    }
                    else if (attr.Name == BuiltInConstant.Pattern)
                    {
                        pattern = attr.Value;
                    }
                    else if (attr.Name == BuiltInConstant.Javascript)
                    {
                        javascript = attr.Value;
                    }
                }

                // The Condition attribute holds the control path; an element without one is
                // skipped and never pushed.
                if (!String.IsNullOrEmpty(path))
                {
                    _dataMappings.Add(new PushDataMapping(path, name, value, reportError,pattern,javascript));
                }
            }

            log.DebugFormat("there are {0} mappings in the definition", this._dataMappings.Count);
            this._mappingInitialized = true;
        }

        /// <summary>
        /// This class is a data item specifying the details of the PushDataToControl command
        /// </summary>
        private class PushDataMapping
        {
            /// <summary>
            /// Function text, stored only for the Javascript pattern and null otherwise.
            /// </summary>
            private string _javascript;

            public PushDataMapping(string path, string name, string value, bool reportError, string pattern, string javascript)
            {
                this.Path = path;
                this.Name = name;
                this.Value = value;
                this.ReportError = reportError;
                // No pattern means Any. Otherwise the text goes through Enum.Parse, which is
                // case-sensitive here and throws ArgumentException for an unknown name.
                if (String.IsNullOrEmpty(pattern))
                    this.Pattern = PushDataPattern.Any;
                else
                    this.Pattern = (PushDataPattern)Enum.Parse(typeof(PushDataPattern), pattern);

                if (this.Pattern == PushDataPattern.Javascript)
                    this._javascript = javascript;
             }

            /// <summary>
            /// Path is actually XML path
            /// </summary>
            public string Path { get; private set; }

            /// <summary>
            /// The value that is to be put into the control
            /// </summary>
            public string Value { get; private set; }

            /// <summary>
            /// Hint text from the definition; it is used in error reports and to pick the Enter-key
            /// case.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// If push data failed, whether to report an error
            /// </summary>
            public bool ReportError { get; private set; }

            public PushDataPattern Pattern
            {
                get;
                private set;
            }

            /// <summary>
            /// substituted value to push
            /// </summary>
            public string ValueToPush { get; set; }

            /// <summary>
            /// Wraps a call to the stored function in parentheses and passes the escaped value as a
            /// single-quoted string. Example: function setName and value O'Neil give
            /// (setName('O\'Neil')); and a null ValueToPush becomes ''.
            /// </summary>
            public String GetJavascript()
            {
                return String.Format("({0}('{1}'));", this._javascript, this.EscapeValueForJavascript(this.ValueToPush ?? ""));
            }

            /// <summary>
            /// That method is responsible for escaping a string for inclusion in
            /// Javascript code.  It can correctly handles strings that would otherwise
            /// break Javascript if included w/ no escaping, such as a string with backslash, newline, or quote characters
            /// For an example, if you take the string 
            /// This is a backslash (\\)feller\\
            /// and do not escape it, like this,
            /// 
            /// Page.ClientScriptCurrentPage.RegisterStartupScript(ST, "", "<script>var x = document.senddata('" + ST + "');</script>");
            /// 
            /// the backslashes will get lost in translation to Javascript, and Javascript will through an error at run-time.
            /// The method fixes and handles all those kinds of abnormalities in the source string in which the abnormality will be treated as a String leterals in Javascript. 
            /// </summary>
            private string EscapeValueForJavascript(string value)
            {
                // Null and empty come back unchanged; GetJavascript has already turned null into
                // an empty string.
                if (String.IsNullOrEmpty(value))
                {
                    return value;
                }
                // Single quotes and backslashes are escaped because the value sits inside a
                // single-quoted literal; for the same reason double quotes are left as they are.
                StringBuilder stringBuilder = new StringBuilder(value.Length);

                foreach (char c in value.ToCharArray())
                {
                    if (c == '\'')
                    {
                        stringBuilder.Append("\\'");
                        continue;
                    }
                    if (c == '\\')
                    {
                        stringBuilder.Append("\\\\");
                        continue;
                    }
                    if (c == '\r')
                    {
                        stringBuilder.Append("\\r");
                        continue;
                    }
                    if (c == '\n')
                    {
                        stringBuilder.Append("\\n");
                        continue;
                    }
                    if (c == '\t')
                    {
                        stringBuilder.Append("\\t");
                        continue;
                    }
                    if (c == '\f')
                    {
                        stringBuilder.Append("\\f");
                        continue;
                    }
                    if (c == '\b')
                    {
                        stringBuilder.Append("\\b");
                        continue;
                    }
                    if (c == '\u0085')
                    {
                        stringBuilder.Append(@"\u0085");
                        continue;
                    }
                    // U+2028 and U+2029 are line terminators in JavaScript source, so left raw
                    // they would break the string literal.
                    if (c == '\u2028')
                    {
                        stringBuilder.Append(@"\u2028");
                        continue;
                    }
                    if (c == '\u2029')
                    {
                        stringBuilder.Append(@"\u2029");
                        continue;
                    }
                    stringBuilder.Append(c);
                }
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// This class stores all interested handles involved in PushData steps
        /// </summary>
        class StoreOfPushDataControl : IControlMatchHandler
        {
            /// <summary>
            /// Control found for each tracked path, keyed by the path string exactly as the mapping
            /// holds it.
            /// </summary>
            private Dictionary<String, Control> _store = new Dictionary<string, Control>();

            public void Handle(string xpath, Control control)
            {
                // If two matches report the same path, the later control replaces the earlier one.
                this._store[xpath] = control;
            }

            public void PutValue(String path, String value, PushDataPattern pattern, int windowHandle)
            {
                // A path the tree walk never reached fails with the path-not-found error, which
                // Execute handles for each mapping according to ReportError.
                if (!this._store.ContainsKey(path))
                {
                    throw new PushDataException(PushDataException.Error_Code_CanNotFindThePath_20069);
                }

                this._store[path].PushValue(value, pattern, windowHandle);
            }
        }
    }
}
