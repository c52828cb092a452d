/*
 * Wraps a UI Automation element as a Control node that records a control tree as XML and later
 * maps live elements back onto that XML. The constructor captures only the runtime id.
 * InitializeInfo and InitializeValues read properties and pattern values lazily, each guarded by
 * its own flag, and CalculateDigest builds on both. ProcessChildren walks the automation children
 * and gives each an id made from the parent's id and a child index; ToXml then writes the cached
 * data as attributes. The Lookup methods search the XML by runtime id, window handle, automation
 * id and digest in turn, then fall back to position, screen distance or ancestry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Automation;
using System.Xml;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    internal class ControlOfAutomationElement : Control
    {
        /// <summary>
        /// If GetRuntimeId returns null or an empty array, defaultRuntimeId is used instead. If the
        /// call throws, the error is logged and _runtimeId stays null, which makes every runtime-id
        /// lookup below skip its first stage.
        /// </summary>
        public ControlOfAutomationElement(AutomationElement elementNode, string defaultRuntimeId)
        {
            try
            {
                _automationElement = elementNode;
                var ran = _automationElement.GetRuntimeId();
                if (ran == null || ran.Length == 0)
                {
                    _runtimeId = defaultRuntimeId;
                }
                else
                {
                    _runtimeId = ControlTreeConverter.ConvertRuntimeId(ran);
                }
            }
            catch (Exception e)
            {
                log.Error("error to get element runtime id", e);
            }
        }

        /// <summary>
        /// Passing null makes the name come from the control type's programmatic name.
        /// </summary>
        public void InitializeInfo()
        {
            InitializeInfo(null);
        }

        /// <summary>
        /// Runs at most once: _infoInitialized is set even after a failure, so a later call with a
        /// different elementName changes nothing. The name is reduced to an ASCII
        /// letters-and-digits token because Name is the step in every XPath query built below. For
        /// example, "ControlType.ListItem" becomes "ListItem", "Edit box_2" becomes "Editbox2", and
        /// "3D" becomes "Lf3D". A name that normalizes to nothing becomes "Lf" followed by the
        /// control type id.
        /// </summary>
        public void InitializeInfo(string elementName)
        {
            if (_infoInitialized) return;

            try
            {
                ControlOfAutomationElement.log.Debug("getting element info");
                var current = _automationElement.Current;
                _ctrlType = current.ControlType;
                if (string.IsNullOrEmpty(elementName))
                    _elementName = _ctrlType.ProgrammaticName ?? string.Empty;
                else
                    _elementName = elementName;
                _automationId = current.AutomationId;
                _className = current.ClassName;
                _label = Obnevio.Connector.Utils.StringUtils.Trim(current.Name);
                _hwnd = current.NativeWindowHandle;
                _frameworkId = current.FrameworkId;
                _processId = current.ProcessId;
                // An empty rectangle stores -1 in all four coordinates, and FindByDistance skips
                // candidates like that.
                if (current.BoundingRectangle.IsEmpty)
                {
                    _bottom = _right = _top = _left = -1;
                }
                else
                {
                    _left = Convert.ToInt32(current.BoundingRectangle.Left);
                    _top = Convert.ToInt32(current.BoundingRectangle.Top);
                    _right = Convert.ToInt32(current.BoundingRectangle.Width);
                    _bottom = Convert.ToInt32(current.BoundingRectangle.Height);
                }

                // An automation id beginning with "LFConnectorW" gives an empty element name, and
                // the normalization steps are skipped.
                if (!string.IsNullOrEmpty(_automationId) && (_automationId.StartsWith("LFConnectorW")))
                    _elementName = "";
                else
                {
                    if (_elementName.StartsWith("ControlType."))
                        _elementName = _elementName.Substring("ControlType.".Length);
                    _elementName = NormalizeElementName(_elementName);
                    if (string.IsNullOrEmpty(_elementName))
                        _elementName = string.Format(CultureInfo.InvariantCulture, "Lf{0}", _ctrlType.Id);
                    if (char.IsDigit(_elementName, 0))
                        _elementName = "Lf" + _elementName;
                }

                var pattern = _automationElement.SafeGetPattern(LegacyIAccessiblePattern.Pattern) as LegacyIAccessiblePattern;
                if (pattern != null)
                {
                    var text = pattern.Current.DefaultAction;
                }
            }
            catch (Exception e)
            {
                log.Fatal("error to get element info", e);
                _elementName = "";
            }
            _infoInitialized = true;
        }

        /// <summary>
        /// Reads pattern values once unless refreshValue is set; each value goes through
        /// GetCanonicValue. legacyValue only affects the value read when this method actually runs,
        /// so it has no effect once values are cached and refreshValue is false. The flag is set
        /// even after an exception, which leaves the fields that were not reached as they were.
        /// </summary>
        public void InitializeValues(ControlTreeContext context, bool legacyValue = false, bool refreshValue = false)
        {
            if (!refreshValue && _valueInitialized) return;
            try
            {
                _textValue = GetCanonicValue(_automationElement.GetTextOfElement());
                _valueValue = GetCanonicValue(_automationElement.GetValueOfElement(legacyValue));
                _toggleValue = GetCanonicValue(_automationElement.GetToggleOfElement());
                // Case-insensitive comparisons. A List element has no selection value when its
                // framework is InternetExplorer, or when the window is IE and HTML use is off. A
                // null selection value keeps the attribute out of ToXml and leaves an empty slot
                // in the digest.
                if (String.Compare(_frameworkId, "InternetExplorer", true) == 0 && String.Compare("List", _elementName, true) == 0)
                {
                    _selectionValue = null;
                }
                else if (String.Compare("List", _elementName, true) == 0 && context.WindowType == LFCWindowType.IE && context.TryUseIEHTML == false)
                {
                    _selectionValue = null;
                }
                else
                {
                    _selectionValue = GetCanonicValue(_automationElement.GetSelectionOfElement());
                }
                _selectionItemValue = GetCanonicValue(_automationElement.GetSelectionItemOfElement());
            }
            catch (Exception e)
            {
                log.Error("errot to get element value", e);
            }
            _valueInitialized = true;
        }

        /// <summary>
        /// The four navigation helpers wrap the neighbour with DefaultRuntimeId_Fake as its
        /// fallback id and do not initialize it. The Lookup methods exclude that id from runtime-id
        /// matching, and callers call InitializeInfo when they need Name.
        /// </summary>
        public ControlOfAutomationElement GetFirstChild()
        {
            AutomationElement automationElement = AutomationUIUtil.SafeFirstChild(_automationElement);
            if (automationElement == null)
            {
                return null;
            }
            return new ControlOfAutomationElement(automationElement, DefaultRuntimeId_Fake);
        }

        public ControlOfAutomationElement GetNextSibling()
        {
            AutomationElement automationElement = AutomationUIUtil.SafeNextSibling(_automationElement);
            if (automationElement == null)
            {
                return null;
            }
            return new ControlOfAutomationElement(automationElement, DefaultRuntimeId_Fake);
        }

        public ControlOfAutomationElement GetPreviousSibling()
        {
            AutomationElement automationElement = AutomationUIUtil.SafePreviousSibling(_automationElement);
            if (automationElement == null)
            {
                return null;
            }
            return new ControlOfAutomationElement(automationElement, DefaultRuntimeId_Fake);
        }

        public ControlOfAutomationElement GetParent()
        {
            AutomationElement automationElement = AutomationUIUtil.SafeGetParent(_automationElement);
            if (automationElement == null)
            {
                return null;
            }
            return new ControlOfAutomationElement(automationElement, DefaultRuntimeId_Fake);
        }

        /// <summary>
        /// These three properties read the live element on each call instead of the cached fields.
        /// An element that is no longer available counts as off screen, with an empty rectangle and
        /// process id 0.
        /// </summary>
        public bool IsOffScreen
        {
            get
            {
                try
                {
                    AutomationElement.AutomationElementInformation automationElementInformation = _automationElement.Current;
                    return automationElementInformation.IsOffscreen;
                }
                catch (ElementNotAvailableException)
                {
                    return true;
                }
            }
        }

        public Rect BoundingRect
        {
            get
            {
                try
                {
                    AutomationElement.AutomationElementInformation automationElementInformation = _automationElement.Current;
                    return automationElementInformation.BoundingRectangle;
                }
                catch (ElementNotAvailableException)
                {
                    return Rect.Empty;
                }
            }
        }

        public int ProcessId
        {
            get
            {
                try
                {
                    AutomationElement.AutomationElementInformation automationElementInformation = _automationElement.Current;
                    return automationElementInformation.ProcessId;
                }
                catch (ElementNotAvailableException)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// This stays null until InitializeInfo has run.
        /// </summary>
        public override string Name
        {
            get
            {
                return _elementName;
            }
        }

        /// <summary>
        /// Runtime mode returns no children in two cases: an IE server window while HTML use is on,
        /// and a Table or Tree with a native handle in a desktop application. Both early returns
        /// come before StepInto, so the tracker always gets a matching StepOut.
        /// </summary>
        public override Control[] ProcessChildren(ControlTreeContext context)
        {
            if (context.IsRuntime)
            {
                if (context.TryUseIEHTML && String.Compare(_className, Class_IE_Server, true) == 0)
                    return new Control[0];

                if ((_ctrlType == ControlType.Table || _ctrlType == ControlType.Tree) && context.IsDesktopApplication && _hwnd != 0)
                    return new Control[0];

                if (context.Tracker.TrackerEnabled)
                    context.Tracker.StepInto();


                var collection4RT = new List<Control>();
                for (AutomationElement automationElement = _automationElement.SafeFirstChild();
                    automationElement != null;
                    automationElement = automationElement.SafeNextSibling())
                {
                    // The child index is the number of children already kept, so children skipped
                    // by the tracker take no index. For example, with parent id "42,1", if the
                    // first child is skipped the second child gets "42,1,0".
                    var node = string.Format(CultureInfo.InvariantCulture, Format_RuntimeId, _runtimeId, collection4RT.Count);
                    var child = new ControlOfAutomationElement(automationElement, node);
                    child.InitializeInfo();
                    if (context.Tracker.TrackerEnabled)
                    {
                        // With SkipMe the child is dropped before its values are read. With
                        // SkipSiblings the loop stops after this child, whether or not the child
                        // was kept.
                        var option = context.Tracker.OnControl(child);
                        if ((option & ControlTreeTrackOption.SkipMe) == ControlTreeTrackOption.None)
                        {
                            child.InitializeValues(context);
                            collection4RT.Add(child);
                        }
                        if ((option & ControlTreeTrackOption.SkipSiblings) != ControlTreeTrackOption.None)
                        {
                            break;
                        }
                    }
                    else
                    {
                        child.InitializeValues(context);
                        collection4RT.Add(child);
                    }
                }
                if (context.Tracker.TrackerEnabled)
                    context.Tracker.StepOut();
                return collection4RT.ToArray();
            }
            else
            {
                // Design mode keeps every child. An IE server window with a handle gets a single
                // ControlOfHTMLDocument child, and the handle is registered in IEControlCache with
                // a null value.
                var collection = new List<Control>();

                AutomationElement automationElement;
                if (context.TryUseIEHTML)
                {
                    if (String.Compare(_className, Class_IE_Server, true) == 0)
                        if (_hwnd != 0)
                        {
                            context.IEControlCache[new IntPtr(_hwnd)] = null;
                            var control = new ControlOfHTMLDocument(_hwnd);
                            collection.Add(control);
                            return collection.ToArray();
                        }
                }

                if ((_ctrlType == ControlType.Table || _ctrlType == ControlType.Tree)
                    && context.IsDesktopApplication
                    && _hwnd != 0)
                { 
                    // The structure flag makes ToXml write AttrStructure, which LookupBottomUp and
                    // LookupDataStructure use to stop descending into this element.
                    _isStructure = true;
                    return new Control[0];
                }


                for (automationElement = _automationElement.SafeFirstChild(); automationElement != null; automationElement = automationElement.SafeNextSibling())
                {
                    var path = string.Format(CultureInfo.InvariantCulture, Format_RuntimeId, _runtimeId, collection.Count);
                    var child2 = new ControlOfAutomationElement(automationElement, path);
                    child2.InitializeInfo();
                    child2.InitializeValues(context);
                    collection.Add(child2);
                }
                return collection.ToArray();
            }
        }

        /// <summary>
        /// Identity attributes are written only when present. The four coordinates, digest and
        /// runtime id are always written, and the chosen push pattern is written only outside
        /// runtime mode. The structure attribute appears only if ProcessChildren already ran in
        /// design mode on this instance.
        /// </summary>
        public override void ToXml(XmlElement child, ControlTreeContext context)
        {
            ControlOfAutomationElement.log.DebugFormat("write element {0} to xml", _label);
            InitializeInfo();
            if (!string.IsNullOrEmpty(_automationId))
                child.SetAttribute(AttrAutomationId, _automationId);
            if (!string.IsNullOrEmpty(_className))
                child.SetAttribute(AttrClassName, _className);
            if (_label != null)
                child.SetAttribute(AttrName, _label);
            if (_hwnd != 0)
                child.SetAttribute(AttrNativeWindowHandle, XmlConvert.ToString(_hwnd));
            if (_isStructure)
                child.SetAttribute(AttrStructure, XmlConvert.ToString(_isStructure));
            child.SetAttribute(AttrTop, XmlConvert.ToString(_top));
            child.SetAttribute(AttrLeft, XmlConvert.ToString(_left));
            child.SetAttribute(AttrBottom, XmlConvert.ToString(_bottom));
            child.SetAttribute(AttrRight, XmlConvert.ToString(_right));
            if (!context.IsRuntime)
            {
                child.SetAttribute(AttrChosenPattern, XmlConvert.ToString((int)GetChosenPattern(context.WindowType)));
            }

            InitializeValues(context);
            // The text value is omitted when it equals the value value (case-sensitive). If the
            // value value is null and the text is not, the compare is non-zero and the text is
            // written.
            if (_textValue != null && String.Compare(_valueValue, _textValue, false) != 0)
                child.SetAttribute(AttrTextValue, _textValue);
            if (_valueValue != null)
                child.SetAttribute(AttrValueValue, _valueValue);
            if (_selectionValue != null)
                child.SetAttribute(AttrSelectionValue, _selectionValue);
            if (_selectionItemValue != null)
                child.SetAttribute(AttrSelectionItemValue, _selectionItemValue);
            if (_toggleValue != null)
                child.SetAttribute(AttrToggleValue, _toggleValue);
            CalculateDigest(context);
            child.SetAttribute(AttrDigest, _digest);
            child.SetAttribute(AttrRuntimeId, _runtimeId);
        }

        public override void PushValue(string value, PushDataPattern pattern, int windowHandle)
        {
            PushDataToAutomationElement.FillElement(_automationElement, value, pattern, windowHandle);
        }

        /// <summary>
        /// Computed once per instance; later calls return the cached digest even if values were
        /// refreshed. Null fields format as empty strings. For example, label "OK", name "Button",
        /// class "Button" and no values give "OK-Button-Button-----".
        /// </summary>
        private void CalculateDigest(ControlTreeContext context, bool legacyValue = false)
        {
            if (_digestInitialized) return;
            InitializeInfo();
            InitializeValues(context, legacyValue);
            _digest = string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}-{7}", _label, _elementName, _className, _valueValue, _textValue, _toggleValue, _selectionValue, _selectionItemValue);
            _digestInitialized = true;
        }

        /// <summary>
        /// Keeps only ASCII letters and digits, so spaces, punctuation and non-ASCII letters are
        /// dropped. For example, "Check-Box 1" becomes "CheckBox1".
        /// </summary>
        private string NormalizeElementName(string elementName)
        {
            var stringBuilder = new System.Text.StringBuilder(elementName.Length);
            var text = elementName;
            for (var i = 0; i < text.Length; i = i + 1)
            {
                var c = text[i];
                if (c >= 'A' && c <= 'Z')
                    stringBuilder.Append(c);
                else if (c >= 'a' && c <= 'z')
                    stringBuilder.Append(c);
                else if (c >= '0' && c <= '9')
                    stringBuilder.Append(c);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Filled with the element name, an attribute name and a literal. String values go through
        /// EscapeXpathString; the window handle is inserted as a plain number.
        /// </summary>
        private const string XPathTemplate = "//{0}[@{1}={2}]";
        /// <summary>
        /// Tries increasingly loose keys, all limited to elements named Name. A runtime id or
        /// handle match returns the first hit. An automation id or digest must match exactly one
        /// node. Otherwise the digest matches go to FindByDistance, which returns null when there
        /// are none.
        /// </summary>
        public XmlElement LookupByIdentifier(XmlDocument document, ControlTreeContext context)
        {
            InitializeInfo();
            if (!string.IsNullOrEmpty(_runtimeId) && String.Compare(_runtimeId, DefaultRuntimeId_Fake) != 0)
            {
                ControlOfAutomationElement.log.DebugFormat("find element {0} in document by runtime", _runtimeId);
                var xpath = string.Format(XPathTemplate, Name, AttrRuntimeId, EscapeXpathString(_runtimeId));
                var xmlElement = document.SelectSingleNode(xpath) as XmlElement;
                if (xmlElement != null)
                    return xmlElement;
            }
            if (_hwnd != 0)
            {
                ControlOfAutomationElement.log.DebugFormat("find element {0} in document by hwnd", _hwnd);
                var xpath2 = string.Format(XPathTemplate, Name, AttrNativeWindowHandle, Convert.ToString(_hwnd));
                var xmlElement2 = document.SelectSingleNode(xpath2) as XmlElement;
                if (xmlElement2 != null)
                    return xmlElement2;
            }
            if (!string.IsNullOrEmpty(_automationId))
            {
                ControlOfAutomationElement.log.DebugFormat("find element {0} in document by automation id", _automationId);
                var xpath3 = string.Format(XPathTemplate, Name, AttrAutomationId, EscapeXpathString(_automationId));
                var xmlNodeList = document.SelectNodes(xpath3);
                // Duplicate automation ids fall through to the digest stage.
                if (xmlNodeList.Count == 1)
                    return xmlNodeList[0] as XmlElement;
            }
            CalculateDigest(context);
            log.DebugFormat("find element {0} in document by digest", _digest);
            var xpath4 = string.Format(XPathTemplate, Name, AttrDigest, EscapeXpathString(_digest));
            var xmlNodeList2 = document.SelectNodes(xpath4);
            if (xmlNodeList2.Count == 1)
                return xmlNodeList2[0] as XmlElement;
            return FindByDistance(xmlNodeList2);
        }

        /// <summary>
        /// Finds the XML node for the smallest element containing screen point (x, y), walking this
        /// live subtree and xmlElement's children in parallel.
        /// </summary>
        public XmlElement LookupTopDown(int x, int y, XmlElement xmlElement, ControlTreeContext context)
        {
            if (xmlElement == null)
                return null;
            double num;
            return LookupTopDown(x, y, xmlElement, context, out num);
        }

        /// <summary>
        /// Live children and XML child elements are paired by position, so the XML must mirror the
        /// live child order. An element with a usable rectangle that misses the point prunes its
        /// whole subtree. An element whose rectangle is empty or no wider or taller than 0.1 is not
        /// pruned, but it cannot be the result itself. For example, if a 100x100 parent contains
        /// the point, along with child A of 50x20 (area 1000) and child B of 10x10 (area 100), B is
        /// returned with minArea 100. On equal areas the earlier child is kept.
        /// </summary>
        private XmlElement LookupTopDown(int x, int y, XmlElement xmlElement, ControlTreeContext context, out double minArea)
        {
            if (xmlElement == null)
            {
                minArea = double.MaxValue;
                return null;
            }
            var controlOfAutomationElement = GetFirstChild();
            var xmlElement2 = xmlElement.FirstChild as XmlElement;
            XmlElement result = null;
            minArea = double.MaxValue;
            var boundingRect = BoundingRect;
            if (!boundingRect.IsEmpty && (boundingRect.Width > 0.1 && boundingRect.Height > 0.1 && !boundingRect.Contains(x, y)))
            {
                minArea = double.MaxValue;
                return null;
            }
            while (controlOfAutomationElement != null)
            {
                double num;
                var xmlElement3 = controlOfAutomationElement.LookupTopDown(x, y, xmlElement2, context, out num);
                if (xmlElement3 != null && num < minArea)
                {
                    result = xmlElement3;
                    minArea = num;
                }
                controlOfAutomationElement = controlOfAutomationElement.GetNextSibling();
                // Once the XML siblings run out, the remaining live children are searched against
                // null and return nothing.
                if (xmlElement2 != null)
                    xmlElement2 = xmlElement2.NextSibling as XmlElement;
            }
            // The element itself is the answer only when no descendant matched and its own
            // rectangle contains the point.
            if (result == null)
            {
                if (!boundingRect.IsEmpty && (boundingRect.Width > 0.1 && boundingRect.Height > 0.1) && boundingRect.Contains(x, y))
                {
                    minArea = boundingRect.Width * boundingRect.Height;
                    result = xmlElement;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same four stages as LookupByIdentifier, then resolves the parent recursively up
        /// to the root. A structure parent is returned as is, because design-mode ProcessChildren
        /// records no children under it. Otherwise the digest is searched among the parent's direct
        /// children, and finally the element is located by its position among same-named siblings.
        /// </summary>
        public XmlElement LookupBottomUp(XmlDocument document, ControlTreeContext context)
        {
            InitializeInfo();
            if (!string.IsNullOrEmpty(_runtimeId) && String.Compare(_runtimeId, DefaultRuntimeId_Fake) != 0)
            {
                ControlOfAutomationElement.log.DebugFormat("find element {0} in document by runtime", _runtimeId);
                var xpath = string.Format(XPathTemplate, Name, AttrRuntimeId, EscapeXpathString(_runtimeId));
                var xmlElement = document.SelectSingleNode(xpath) as XmlElement;
                if (xmlElement != null)
                    return xmlElement;
            }
            if (_hwnd != 0)
            {
                ControlOfAutomationElement.log.DebugFormat("find element {0} in document by hwnd", _hwnd);
                var xpath2 = string.Format(XPathTemplate, Name, AttrNativeWindowHandle, Convert.ToString(_hwnd));
                var xmlElement2 = document.SelectSingleNode(xpath2) as XmlElement;
                if (xmlElement2 != null)
                    return xmlElement2;
            }
            if (!string.IsNullOrEmpty(_automationId))
            {
                ControlOfAutomationElement.log.DebugFormat("find element {0} in document by automation id", _automationId);
                var xpath3 = string.Format(XPathTemplate, Name, AttrAutomationId, EscapeXpathString(_automationId));
                var xmlNodeList = document.SelectNodes(xpath3);
                if (xmlNodeList.Count == 1)
                    return xmlNodeList[0] as XmlElement;
            }
            CalculateDigest(context);
            log.DebugFormat("find element {0} in document by digest", _digest);
            var xpath4 = string.Format(XPathTemplate, Name, AttrDigest, EscapeXpathString(_digest));
            var xmlNodeList2 = document.SelectNodes(xpath4);
            if (xmlNodeList2.Count == 1)
                return xmlNodeList2[0] as XmlElement;
            var controlOfAutomationElement = GetParent();
            if (controlOfAutomationElement == null)
            {
                return FindByDistance(xmlNodeList2);
            }
            var xmlElement3 = controlOfAutomationElement.LookupBottomUp(document, context);
            if (xmlElement3 == null)
            {
                // With no parent node, the document-wide digest matches go to FindByDistance.
                return FindByDistance(xmlNodeList2);
            }
            if (xmlElement3.HasAttribute(AttrStructure))
            {
                return xmlElement3;
            }
            var xpath5 = string.Format(CultureInfo.InvariantCulture, "child::{0}[@{1}={2}]", Name, AttrDigest, EscapeXpathString(_digest));
            var xmlNodeList3 = xmlElement3.SelectNodes(xpath5);
            if (xmlNodeList3.Count == 1)
                return xmlNodeList3[0] as XmlElement;
            // XPath positions are 1-based. If two earlier siblings share this element's Name, num
            // becomes 3 and the query is "child::Name[3]".
            var num = 1;
            for (var controlOfAutomationElement2 = GetPreviousSibling(); controlOfAutomationElement2 != null; controlOfAutomationElement2 = controlOfAutomationElement2.GetPreviousSibling())
            {
                controlOfAutomationElement2.InitializeInfo();
                if (String.Compare(controlOfAutomationElement2.Name, Name) == 0)
                    num++;
            }
            var xpath6 = string.Format(CultureInfo.InvariantCulture, "child::{0}[{1}]", Name, num);
            return xmlElement3.SelectSingleNode(xpath6) as XmlElement;
        }

        /// <summary>
        /// Builds sub-structure XML nodes under a Table or Tree node that was recorded with a
        /// native handle. A node without the structure or handle attribute is returned unchanged.
        /// Reaching the element that owns the recorded handle returns the structure node itself;
        /// reaching the root without a match returns null. Each level below the structure appends a
        /// new LFCStruct child, with a new GUID runtime id, under the node returned for its parent.
        /// Only the level with initValues set, which the recursion never passes on, gets freshly
        /// refreshed legacy values.
        /// </summary>
        public XmlElement LookupDataStructure(XmlElement structureXmlElement, ControlTreeContext context, bool initValues)
        {
            if (structureXmlElement == null)
            {
                return null;
            }
            if (!structureXmlElement.HasAttribute(AttrStructure))
            {
                return structureXmlElement;
            }
            if (!structureXmlElement.HasAttribute(AttrNativeWindowHandle))
            {
                return structureXmlElement;
            }
            InitializeInfo();
            // XmlConvert throws if the stored handle is not an integer.
            var num = XmlConvert.ToInt32(structureXmlElement.GetAttribute(AttrNativeWindowHandle));
            if (num == _hwnd)
            {
                return structureXmlElement;
            }
            var controlOfAutomationElement = GetParent();
            if (controlOfAutomationElement == null)
            {
                return null;
            }
            var xmlElement = controlOfAutomationElement.LookupDataStructure(structureXmlElement, context, false);
            if (xmlElement == null)
            {
                return null;
            }
            string text = null;
            // The hierarchy key is the label, or the 0-based sibling index when the label is empty
            // or the structure node is named "Tree". For example, an unlabeled third item gets
            // LFCPrefix followed by "2".
            if (string.IsNullOrEmpty(_label) || structureXmlElement.Name == "Tree")
            {
                var num2 = 0;
                var controlOfAutomationElement2 = GetPreviousSibling();
                while (controlOfAutomationElement2 != null)
                {
                    num2++;
                    controlOfAutomationElement2 = controlOfAutomationElement2.GetPreviousSibling();
                }
                text = LFCPrefix + num2.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                text = _label;
            }
            var attribute = structureXmlElement.GetAttribute(AttrRuntimeId);
            var xmlElement2 = structureXmlElement.OwnerDocument.CreateElement(LFCStruct);
            xmlElement2.SetAttribute(AttrRuntimeId, XmlConvert.ToString(Guid.NewGuid()));
            xmlElement2.SetAttribute(AttrSubStructure, XmlConvert.ToString(true));
            xmlElement2.SetAttribute(AttrReferenceId, attribute);
            xmlElement2.SetAttribute(AttrHierarchy, text);
            if (initValues)
            {
                InitializeValues(context, true, true);
                if (_label != null)
                {
                    xmlElement2.SetAttribute(AttrName, _label);
                }
                if (_textValue != null && String.Compare(_valueValue, _textValue, false) != 0)
                {
                    xmlElement2.SetAttribute(AttrTextValue, _textValue);
                }
                if (_valueValue != null)
                {
                    xmlElement2.SetAttribute(AttrValueValue, _valueValue);
                }
                if (_selectionValue != null)
                {
                    xmlElement2.SetAttribute(AttrSelectionValue, _selectionValue);
                }
                if (_selectionItemValue != null)
                {
                    xmlElement2.SetAttribute(AttrSelectionItemValue, _selectionItemValue);
                }
                if (_toggleValue != null)
                {
                    xmlElement2.SetAttribute(AttrToggleValue, _toggleValue);
                }
            }
            xmlElement.AppendChild(xmlElement2);
            return xmlElement2;
        }

        /// <summary>
        /// Picks the candidate whose stored coordinates are closest to this element's, by the sum
        /// of absolute differences. For example, own (10,20,110,40) against a candidate's
        /// (12,20,110,45) gives 2+0+0+5=7. Ties keep the earlier candidate. Candidates with all
        /// four values at or below 0, including the -1 markers, are skipped. If none has a position
        /// the first candidate is returned, and an empty list yields null from the indexer. Each
        /// candidate needs all four integer attributes, or XmlConvert throws.
        /// </summary>
        private XmlElement FindByDistance(XmlNodeList candidateList)
        {
            var num = int.MaxValue;
            XmlElement xmlElement = null;
            foreach (XmlElement xmlElement2 in candidateList)
            {
                var num2 = XmlConvert.ToInt32(xmlElement2.GetAttribute(AttrLeft));
                var num3 = XmlConvert.ToInt32(xmlElement2.GetAttribute(AttrTop));
                var num4 = XmlConvert.ToInt32(xmlElement2.GetAttribute(AttrRight));
                var num5 = XmlConvert.ToInt32(xmlElement2.GetAttribute(AttrBottom));
                if (num2 <= 0 && num3 <= 0 && num4 <= 0 && num5 <= 0)
                {
                    continue;
                }
                var num6 = Math.Abs(_left - num2) + Math.Abs(_top - num3) + Math.Abs(_right - num4) + Math.Abs(_bottom - num5);
                if (num6 < num)
                {
                    num = num6;
                    xmlElement = xmlElement2;
                }
            }
            if (xmlElement == null)
                return candidateList[0] as XmlElement;
            return xmlElement;
        }

        /// <summary>
        /// Combines push flags from the supported patterns. An editable Value pattern adds Value.
        /// For Java Swing, Selection, Toggle and Invoke all map to Toggle and SelectionItem is
        /// ignored. For other windows they map to Selection, Value and PushButton, and
        /// SelectionItem adds SelectionItem. For example, an editable value plus Invoke outside
        /// Java gives Value|PushButton. With no flags, a keyboard-focusable element gets
        /// RightClick|DoubleClick. Any exception yields None.
        /// </summary>
        private PushDataPattern GetChosenPattern(LFCWindowType windowType)
        {
            try
            {

                var isJava = windowType == LFCWindowType.JavaSwing;

                var isTextSupported = false;
                var list = new List<PushDataPattern>();
                var supportedPatterns = _automationElement.GetSupportedPatterns();
                var array = supportedPatterns;
                foreach (var automationPattern in array)
                {
                    if (automationPattern.ProgrammaticName == ValuePattern.Pattern.ProgrammaticName)
                    {
                        var valuePattern = _automationElement.SafeGetPattern(ValuePattern.Pattern) as ValuePattern;
                        if (valuePattern != null)
                        {
                            if (!valuePattern.Current.IsReadOnly)
                            {
                                list.Add(PushDataPattern.Value);
                            }
                        }
                    }
                    else if (automationPattern.ProgrammaticName == SelectionPattern.Pattern.ProgrammaticName)
                    {
                        var item = isJava ? PushDataPattern.Toggle : PushDataPattern.Selection;
                        list.Add(item);
                    }
                    else if (automationPattern.ProgrammaticName == SelectionItemPattern.Pattern.ProgrammaticName)
                    {
                        if (!isJava)
                        {
                            list.Add(PushDataPattern.SelectionItem);
                        }
                    }
                    else if (automationPattern.ProgrammaticName == TogglePattern.Pattern.ProgrammaticName)
                    {
                        var item2 = isJava ? PushDataPattern.Toggle : PushDataPattern.Value;
                        list.Add(item2);
                    }
                    else if (automationPattern.ProgrammaticName == InvokePattern.Pattern.ProgrammaticName)
                    {
                        var item3 = isJava ? PushDataPattern.Toggle : PushDataPattern.PushButton;
                        list.Add(item3);
                    }
                    else if (automationPattern.ProgrammaticName == TextPattern.Pattern.ProgrammaticName)
                    {
                        isTextSupported = true;
                    }
                }
                var pushDataPattern = PushDataPattern.None;
                foreach (var item4 in list)
                {
                    pushDataPattern |= item4;
                }
                if (pushDataPattern == PushDataPattern.None)
                {
                    pushDataPattern = (_automationElement.Current.IsKeyboardFocusable ? (PushDataPattern.RightClick |
                                                                                         PushDataPattern.DoubleClick) : PushDataPattern.None);
                }
                return pushDataPattern;
            }
            catch (Exception e)
            {
                log.Error("error to choose element pattern to push data", e);
            }
            return PushDataPattern.None;
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ControlOfAutomationElement");
        /// <summary>
        /// Child ids append ",index" to the parent's id, so ids grow along the path from the root.
        /// </summary>
        private const string Format_RuntimeId = "{0},{1}";
        private readonly AutomationElement _automationElement;
        private bool _digestInitialized = false;
        private string _elementName;
        private bool _infoInitialized = false;
        private bool _valueInitialized = false;
        private string _automationId;
        private string _className;
        private string _runtimeId;
        private string _frameworkId;
        private string _label;
        /// <summary>
        /// A value of 0 means the element has no native window handle, and the handle-based stages
        /// skip it.
        /// </summary>
        private int _hwnd;
        private int _processId;
        private string _textValue;
        private string _valueValue;
        private string _toggleValue;
        private string _selectionValue;
        private string _selectionItemValue;
        private ControlType _ctrlType;
        /// <summary>
        /// Set only by design-mode ProcessChildren for a Table or Tree that has a native handle in
        /// a desktop application.
        /// </summary>
        private bool _isStructure;
        private string _digest;
        /// <summary>
        /// The four coordinates are rounded from the bounding rectangle, or all -1 when it was
        /// empty; FindByDistance compares them with the stored attributes.
        /// </summary>
        private int _left;
        private int _top;
        private int _right;
        private int _bottom;
    }
}
