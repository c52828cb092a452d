/*
 * Reads one token's values from the working window's UI. The constructor turns the element
 * definition's attributes into settings, and Execute refreshes the control tree XML, selects nodes
 * with the Condition XPath and asks GetElementValue for each node's strings. Each value is
 * defaulted when empty, passed through the optional string function, appended to the token and
 * joined into OutputValue. GetElementValue tries a browser or embedded-IE script first, then reads
 * an attribute from the XML node or, for structures, walks the live automation tree by name or
 * ordinal steps.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Automation;
using System.Xml;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Work to find the control, enumerate the structure
    /// </summary>
    internal class ReadControl : ControlWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ReadControl");
        private LFCElementDef _tokenDef;

        public ReadControl(LFCElementDef tokenDef)
        {
            _tokenDef = tokenDef;
            this.TokenName = tokenDef.Name;

            // Defaults set before the attribute loop, so a definition without Property or
            // IgnoreError reads the Default property and reports errors.
            this.Property = LFCControlProperty.Default;
            this.ReportError = true;

            List<string> hierarchy = new List<string>();
            // Attributes are scanned in order and a later attribute of the same name overwrites an
            // earlier one, except StructureHierarchy entries, which accumulate in order into the
            // walk path.
            foreach (LFCAttributeDef attr in tokenDef.Attributes)
            {
                if (attr.Name == null)
                    continue;
                else if (attr.Name == BuiltInConstant.Condition)
                    this.Condition = attr.Value;
                else if (attr.Name == BuiltInConstant.Javascript)
                    this.Javascript = attr.Value;
                else if (attr.Name == BuiltInConstant.Property)
                {
                    LFCControlProperty ctlProperty;
                    // An unparseable Property value keeps the current setting instead of failing.
                    if (Enum.TryParse(attr.Value, out ctlProperty))
                        this.Property = ctlProperty;
                }
                else if (attr.Name == BuiltInConstant.IsStructure)
                {
                    // Case-insensitive compare: "TRUE" or "true" turns structure mode on; any
                    // other text, including empty, turns it off.
                    if (String.Compare(attr.Value, "True", true) == 0)
                        this.IsStructure = true;
                    else
                        this.IsStructure = false;
                }
                else if (attr.Name == BuiltInConstant.StructureHierarchy)
                    hierarchy.Add(attr.Value);
                else if (attr.Name == BuiltInConstant.IgnoreError)
                {
                    if (String.Compare(attr.Value, "True", true) == 0)
                        this.ReportError = false;
                    else
                        this.ReportError = true;
                }
                else if (attr.Name == BuiltInConstant.Type)
                {
                    LFCTokenType tokenType;
                    // Unlike Property, an unrecognised Type value resets the type to String
                    // instead of keeping the earlier value.
                    if (Enum.TryParse(attr.Value, out tokenType))
                        this.TokenType = tokenType;
                    else
                        this.TokenType = LFCTokenType.String;
                }
                else if (attr.Name == BuiltInConstant.Pattern)
                    this.TokenPattern = attr.Value;
                else if (attr.Name == BuiltInConstant.DefaultValue)
                {
                    this.DefaultValueForEmpty = attr.Value;
                }
            }
            // Structure mode needs at least one hierarchy step, so a definition without one fails
            // at construction rather than during execution.
            if (this.IsStructure)
            {
                if (hierarchy.Count == 0)
                {
                    throw new LFCServiceException(LFCServiceErrors.NO_STRUCTURE_HIERARCHY_PROVIDED);
                }
                this.StructureHierarchy = hierarchy.ToArray();
            }

            this.Function = StringManipulation.LoadFromChildren(tokenDef);
        }

        public bool ReportError { get; private set; }
        public bool IsStructure { get; private set; }
        public string[] StructureHierarchy { get; private set; }
        public LFCTokenType TokenType { get; private set; }
        public string TokenPattern { get; private set; }
        public string TokenName { get; private set; }
        public string Condition { get; private set; }
        public LFCControlProperty Property { get; private set; }
        public string Javascript { get; private set; }
        public IStringFunction Function { get; private set; }
        public string DefaultValueForEmpty { get; private set; }
        public string OutputValue { get; private set; }

        public override string WorkName => Properties.Resources.STR_READING_CONTROLS;

        public override bool Execute(FlowContext context)
        {
            log.Info("start");

            // Without a condition the step reports success and leaves the token untouched.
            if (String.IsNullOrEmpty(this.Condition))
            {
                log.Info("no condition found");
                return true;
            }

            LFCTokenValue tokenVal;
            // An existing token is reused, so this read appends to the values it already holds;
            // otherwise a new token is built from this definition's type and pattern.
            if (!context.TryGetToken(TokenName, out tokenVal))
            {
                tokenVal = new LFCTokenValue();
                tokenVal.Name = TokenName;
                tokenVal.Type = TokenType;
                tokenVal.Pattern = TokenPattern;
            }

            ControlTreeToXml checkExportUI = new ControlTreeToXml(context.GetFlowDefinition(), context.WorkingWindow);
            checkExportUI.Execute(context);
            XmlNodeList controlNodes = context.GetControlTree().SelectNodes(this.Condition);
            log.InfoFormat("found {0} nodes", controlNodes.Count);

            // With IgnoreError an empty match is only logged; the loop below adds nothing, yet the
            // token is still stored and OutputValue becomes an empty string.
            if (controlNodes.Count == 0)
            {
                if (this.ReportError)
                    throw new LFCServiceException(LFCServiceErrors.NO_MATCHING_CONTROLS_IN_UI_TREE, this.TokenName);
                else
                    log.ErrorFormat("could not find the value of '{0}'", this.TokenName);
            }

            List<string> resultValues = new List<string>();
            foreach (XmlNode xnode in controlNodes)
            {
                // Nodes that are not XmlElement become null and GetElementValue returns null for
                // them, so they add no values.
                var val = GetElementValue(context, xnode as XmlElement);
                if (val != null)
                {
                    foreach(var item in val)
                    {
                        string transItem = item;
                        // The default replaces null or empty items only when a non-empty default
                        // is set, and the function runs after defaulting, so it sees the default
                        // too: with item "" and default "N/A" and no function, "N/A" is stored.
                        if (string.IsNullOrEmpty(item) && !string.IsNullOrEmpty(this.DefaultValueForEmpty))
                        {
                            transItem = this.DefaultValueForEmpty;
                        }

                        String valueToUse = transItem;
                        if (this.Function != null)
                        {
                            valueToUse = this.Function.Call(transItem);
                        }
                        resultValues.Add(valueToUse);
                        tokenVal.Value.Add(valueToUse);
                    }
                }
            }

            // Values from all matched nodes are flattened in node order and comma-joined: one node
            // giving "a" and another giving "b","c" produce "a,b,c".
            this.OutputValue = String.Join(",", resultValues);
            context.AddOrUpdateToken(tokenVal.Name, tokenVal);
            log.Info("end");
            
            return true;
        }

        private string[] GetElementValue(FlowContext context, XmlElement xmlElement)
        {
            if (null == xmlElement)
                return null;

            // try to run the specified javascript first
            if (!String.IsNullOrEmpty(this.Javascript))
            {
                // In Chrome or Firefox the script result is the single value and the node's own
                // attributes are not read; service exceptions pass through, other exceptions are
                // wrapped as QUERY_FAILED with the token name.
                if (context.WorkingWindowType == LFCWindowType.Chrome)
                {
                    try
                    {
                        var res = EvaluateChromeScript(context, this.Javascript);
                        return new string[] { res };
                    }
                    catch (LFCServiceException lfc)
                    {
                        throw lfc;
                    }
                    catch (Exception ex)
                    {
                        throw new LFCServiceException(LFCServiceErrors.QUERY_FAILED, ex, new string[] { TokenName });
                    }
                } 
                else if (context.WorkingWindowType == LFCWindowType.Mozilla)
                {
                    try
                    {
                        var res = EvaluateFirefoxScript(context, this.Javascript);
                        return new string[] { res };
                    }
                    catch (LFCServiceException lfc)
                    {
                        throw lfc;
                    }
                    catch (Exception ex)
                    {
                        throw new LFCServiceException(LFCServiceErrors.QUERY_FAILED, ex, new string[] { TokenName });
                    }
                }
                
                // For other window types a script runs only on an embedded IE server element whose
                // NativeWindowHandle parses as an int; a different class or an unparseable handle
                // falls through to the property reading below.
                String className = xmlElement.GetAttribute("ClassName");
                if (String.Compare(className, "Internet Explorer_Server", true) == 0)
                {
                    String handle = xmlElement.GetAttribute("NativeWindowHandle");
                    int hwnd = 0;
                    if (Int32.TryParse(handle, NumberStyles.Any, CultureInfo.InvariantCulture, out hwnd))
                    {
                        // A null script result returns null, which Execute skips, with no fallback
                        // to the property read.
                        String result = ControlWork.RunJavascript(context, hwnd, this.Javascript);
                        if (result != null)
                            return new String[] { result };
                        else
                            return null;
                    }
                }
            }

            // now we know that the target elemen is Structure or simple element
            AutomationElement targetAE;
            // Non-structure reads take the value from attributes stored on the XML node rather
            // than from the live element.
            if (this.IsStructure == false)
            {
                string sourceVal = null;
                switch (this.Property)
                {
                    case LFCControlProperty.Label:
                        sourceVal = xmlElement.GetAttribute("Name");
                        break;
                    case LFCControlProperty.Selection:
                        sourceVal = xmlElement.GetAttribute("SV");
                        break;
                    case LFCControlProperty.SelectionItem:
                        sourceVal = xmlElement.GetAttribute("SIV");
                        break;
                    case LFCControlProperty.Text:
                        sourceVal = xmlElement.GetAttribute("TV");
                        break;
                    case LFCControlProperty.Toggle:
                        sourceVal = xmlElement.GetAttribute("TGV");
                        break;
                    case LFCControlProperty.Value:
                        sourceVal = xmlElement.GetAttribute("VV");
                        break;
                }
                // GetAttribute gives an empty string for a missing attribute, so that case yields
                // one empty value the default can replace; only a Property outside these six
                // cases, such as Default, leaves sourceVal null and yields no values.
                if (sourceVal == null)
                    return new String[0];
                else
                    return new String[] { sourceVal };
            }

            // now match the structure to find the value
            targetAE = Transform(xmlElement);

            // Only structure reads get here, since the branch above always returns; each hierarchy
            // step descends one level from the element Transform produced.
            if (this.IsStructure)
            {
                foreach (String hierarchy in this.StructureHierarchy)
                {
                    if (context.IsForceTerminated)
                        throw new LFCServiceException(LFCServiceErrors.USER_INTERRUPTED);

                    // An ordinal step picks a child by position: index 2 takes the first child,
                    // then moves to the next sibling twice, landing on the third child; a negative
                    // or non-numeric index is treated as a bad hierarchy.
                    if (hierarchy.StartsWith(Constants.ORDINAL_INDEX_TAG))
                    {
                        /// skip to the given sibling
                        string iString = hierarchy.Substring(Constants.ORDINAL_INDEX_TAG.Length);
                        int index;
                        if (Int32.TryParse(iString, NumberStyles.Any, CultureInfo.InvariantCulture, out index))
                        {
                            if (index < 0)
                                throw new LFCServiceException(LFCServiceErrors.NO_STRUCTURE_HIERARCHY_PROVIDED);
                            targetAE = targetAE.SafeFirstChild();
                            while (index > 0 && targetAE != null)
                            {
                                targetAE = targetAE.SafeNextSibling();
                                --index;
                            }
                        }
                        else
                            throw new LFCServiceException(LFCServiceErrors.NO_STRUCTURE_HIERARCHY_PROVIDED);
                    }
                    else
                    {
                        // A name step scans the children in order and stops at the first whose
                        // Name matches exactly, case-sensitively; a missing Name counts as empty
                        // text.
                        targetAE = targetAE.SafeFirstChild();
                        while (targetAE != null)
                        {
                            object temp = targetAE.GetCurrentPropertyValue(AutomationElement.NameProperty, true);
                            string nameOfElement = temp as String;
                            nameOfElement = (nameOfElement == null) ? "" : nameOfElement;
                            if (String.Compare(nameOfElement, hierarchy, false) == 0)
                            {
                                break;
                            }
                            targetAE = targetAE.SafeNextSibling();
                        }
                    }

                    /// going nowhere
                    if (targetAE == null)
                    {
                        // A dead end stops the walk; with IgnoreError it is only logged and null
                        // is returned, so Execute adds nothing for this node.
                        if (this.ReportError)
                            throw new LFCServiceException(LFCServiceErrors.QUERY_FAILED, TokenName);
                        else
                            log.ErrorFormat("could not the value of '{0}' in the structure", TokenName);
                        return null;
                    }
                }
            }

            // Structure reads query the live element for the chosen property; Default or any
            // unlisted property falls through to GetElementValue at the end.
            switch (this.Property)
            {
                case LFCControlProperty.Label:
                    return targetAE.GetNameOfElement();
                case LFCControlProperty.Selection:
                    return targetAE.GetSelectionOfElement();
                case LFCControlProperty.SelectionItem:
                    return targetAE.GetSelectionItemOfElement();
                case LFCControlProperty.Text:
                    return targetAE.GetTextOfElement();
                case LFCControlProperty.Toggle:
                    return targetAE.GetToggleOfElement();
                case LFCControlProperty.Value:
                    return targetAE.GetValueOfElement(true);
            }

            return targetAE.GetElementValue();
        }
    }
}
