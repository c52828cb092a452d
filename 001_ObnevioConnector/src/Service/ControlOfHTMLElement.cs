/*
 * Wraps one MSHTML DOM element as a node in a control tree, capturing its tag, name, text, value
 * and checked or selected state once, in the constructor, together with a jQuery-style selector
 * that locates it. The constructor also tags the live element with a fresh GUID attribute, and
 * ToXml writes that same id out. ProcessChildren builds one child node per element child, deriving
 * each child's selector from the parent's with nth-child. For a frame or iframe, it reads the
 * frame document on the main thread and walks that document's body, passing down an origin
 * selector for that document. ToXml emits the captured fields as attributes, and pushing a value
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using mshtml; 
using System.Xml;
using System.Runtime.CompilerServices;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    class ControlOfHTMLElement : Control
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ControlOfHTMLElement");

        /// <summary>
        /// jQuery expression for an iframe's document. It becomes the origin selector, used as the
        /// lookup context, for elements inside the iframe.
        /// </summary>
        private static readonly string EmbeddedIframeTemplate = "$('{0}').contents()";
        /// <summary>
        /// JavaScript expression for a frame's document, looked up by the frame's name attribute.
        /// </summary>
        private static readonly string EmbeddedFrameTemplate = "top.frames['{0}'].document";
        /// <summary>
        /// Characters that get escaped in an id selector.
        /// </summary>
        private static readonly List<char> SpecialCharInSelector = new List<char>() { '!', '\"', '#', '$', '%', '&', '\'', '(', ')', '*', '+', ',', '.', '/', ':', ';', '<', '=', '>', '?', '@', '[', '\\', ']', '^', '`', '{', '|', '}', '~', ' ', '_' };
        private string _tagName;
        private string _className;
        private string _runtimeId;
        private mshtml.IHTMLElement _htmlElement;

        private string _selector;

        /// <summary>
        /// Null means the element lives in the top document; otherwise it holds a jQuery expression
        /// for the containing frame document.
        /// </summary>
        private string _originSelector = null;
        private string _text;
        private string _value;
        private string _name;
        private string _selection;

        private static readonly List<string> IngoreElements = new List<string>() {"br", "script", "option", "style", "link"}; 

        private const string RootSelectorTemplate = "body > :nth-child({0})";
        /// <summary>
        /// For example, parent "#main" and index 2 give "#main &gt; :nth-child(2)".
        /// </summary>
        private const string ChildSelectorTemplate = "{0} > :nth-child({1})";

        
        private const string IdSelectorTemplate = "#{0}";
        /// <summary>
        /// Produces a jQuery lookup scoped to a context, such as $('sel', ctx).
        /// </summary>
        private const string EmbedElementFormatter = "$('{0}', {1})";

        private const string ElementFormatter = "$('{0}')";

        public ControlOfHTMLElement(string originSelector, string selector, IHTMLElement element)
        {
            // With a null element every field stays null, so ToXml adds no attributes.
            if (element == null)
            {
                return;
            }

            _originSelector = originSelector;

            // An id is used only when it has no digit or hyphen; otherwise the positional selector
            // passed in by the parent is kept.
            if(DoesElementIdMakeSense(element.id))
            {
                StringBuilder sb = new StringBuilder(32);
                var eleId = element.id;
                // Each special character gets two backslash characters in front. The selector is
                // later placed inside a single-quoted JavaScript string, where they read as one
                // CSS escape. For example, id "a.b" becomes #a\\.b in the text and #a\.b to
                // jQuery.
                for(int i = 0; i < eleId.Length; i++)
                {
                    char c = eleId[i];
                    if(SpecialCharInSelector.Contains(c))
                    {
                        sb.Append("\\\\");
                    }

                    sb.Append(c);
                }

                _selector = string.Format(CultureInfo.InvariantCulture, IdSelectorTemplate, sb);
            }
            else
            {
                _selector = selector;
            }
            
            _htmlElement = element;
            // Each instance gets a new GUID, so building the tree again re-stamps the same element
            // with a different id.
            _runtimeId = Guid.NewGuid().ToString();

            try
            {
                // A failure here is only logged, and construction carries on.
                _htmlElement.setAttribute(FakeRuntimeIdFlag, _runtimeId, 1);
            }
            catch (Exception ex)
            {
                log.Error("there is an error to set element attribute", ex);
            }
            
            try
            {
                string tagName = element.tagName;
                if (string.IsNullOrEmpty(tagName))
                {
                    tagName = "UnknownTag";
                }
                // VerifyName throws XmlException for a tag that is not a valid XML name. The catch
                // below then skips all remaining capture and leaves _tagName null.
                _tagName = XmlConvert.VerifyName(tagName);

                // An empty name is normalised to null so ToXml leaves the attribute out.
                _name = Convert.ToString(element.getAttribute("name", 0));
                if (string.IsNullOrEmpty(_name))
                {
                    _name = null;
                }
                _text = GetCanonicValue(element.innerText);
                _selection = null;
                if (string.Compare(_tagName, "input", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    
                    _value = Convert.ToString(_htmlElement.getAttribute("value", 0));
                    if (_value == null)
                    {
                        _value = "";
                    }
                    // For inputs, an empty innerText is dropped, so only the value attribute is
                    // written.
                    if (string.IsNullOrEmpty(_text))
                    {
                        _text = null;
                    }

                    string type = _htmlElement.getAttribute("type", 0);
                    if (string.Compare(type, "checkbox", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(type, "radio", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // For checkbox and radio, Name becomes the type string. Selection becomes
                        // "True" or "False" from Convert.ToString of the bool.
                        _tagName = type;
                        string selected = Convert.ToString(_htmlElement.getAttribute("checked", 0));
                        // The checked attribute counts as set when it reads "checked", "1" or
                        // "true", ignoring case; anything else, including empty, means unchecked.
                        var isSelected = string.Compare(selected, "checked", StringComparison.OrdinalIgnoreCase) == 0 || selected == "1" || string.Compare(selected, "true", StringComparison.OrdinalIgnoreCase) == 0;
                        _selection = Convert.ToString(isSelected);
                    }
                }
                else if(string.Compare(_tagName, "select", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // Text and value become comma-joined lists over the selected options. For
                    // example, with options A (value "a") and C (value "c") selected, text is
                    // "A,C" and value is "a,c". Only direct children are scanned.
                    _text = "";
                    _value = "";
                    foreach(IHTMLElement child in element.children)
                    {
                        if(string.Compare(child.tagName, "option", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            string selected = Convert.ToString(child.getAttribute("selected", 0));
                            var isSelected = string.Compare(selected, "selected", StringComparison.OrdinalIgnoreCase) == 0 || selected == "1" || string.Compare(selected, "true", StringComparison.OrdinalIgnoreCase) == 0;
                            if(isSelected)
                            {
                                if(_text != "")
                                {
                                    _text += ",";
                                }
                                _text += GetCanonicValue(child.innerText);


                                string value = Convert.ToString(child.getAttribute("value", 0));
                                if (value != null)
                                {
                                    if (_value != "")
                                    {
                                        _value += ",";
                                    }

                                    _value += value;
                                }

                            }
                        }
                    }
                }

                else if(string.Compare(_tagName, "textarea", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    _value = Convert.ToString(_htmlElement.getAttribute("value", 0));
                    if (_value == null)
                    {
                        _value = "";
                    }
                    // A textarea reports only its value, not its text.
                    _text = null;
                }
                else if(string.Compare(_tagName, "a", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // For anchors, the value is the href attribute.
                    _value = Convert.ToString(_htmlElement.getAttribute("href", 0));
                    if (_value == null)
                    {
                        _value = "";
                    }
                }
            }
            catch(XmlException ex)
            {
               log.Error("there is an error to check html element name", ex);
            }
            // Read outside the try, so the class is captured even when tag validation fails.
            _className = element.className;
        }

        public override string Name
        {
            get
            {
                return _tagName;
            }
        }

        public override Control[] ProcessChildren(ControlTreeContext context)
        {
            log.DebugFormat("processing element {0} - id: {1}, class: {2}", _tagName, _runtimeId, _className);
            if(string.Compare("frame", _tagName, StringComparison.OrdinalIgnoreCase) == 0
                || string.Compare("iframe", _tagName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                IHTMLDocument2 frameDoc = null;
                // The frame document is fetched inside an action handed to the dispatcher and
                // captured by the closure. It is read after Invoke returns, and any exception
                // leaves it null.
                MainThreadDispatcher.Invoke(new Action(() => 
                {
                    try
                    {
                        var frame = _htmlElement as HTMLFrameElement;
                        if (frame != null)
                        {
                            if (frame.contentWindow != null)
                            {
                                frameDoc = frame.contentWindow.document;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error("there is an error to get iframe document", ex);
                    }
                    
                }
                    ));

                // With no document or body, control falls through to the ordinary walk over the
                // frame element's own children.
                if (frameDoc != null && frameDoc.body != null)
                {                
                    List<Control> childrenOfFrame = new List<Control>();
                    int iFrameIndex = 1;
                    // Only element nodes (nodeType 1) are kept, and the index counts only those,
                    // starting at 1.
                    foreach (IHTMLElement child in frameDoc.body.children)
                    {
                        IHTMLDOMNode childNode = child as IHTMLDOMNode;
                        if (childNode != null && childNode.nodeType == 1)
                        {
                            string embeddedSelector = null;
                            // An unnamed frame yields top.frames[''].document.
                            if (string.Equals("frame", _tagName, StringComparison.OrdinalIgnoreCase))
                            {
                                embeddedSelector = string.Format(CultureInfo.InvariantCulture, EmbeddedFrameTemplate, _name ?? "");
                            }
                            else
                            {
                                // For a top-level iframe "#f" this gives "$('#f').contents()". An
                                // iframe nested in another frame scopes its lookup to that frame's
                                // origin before calling .contents().
                                if (string.IsNullOrEmpty(_originSelector))
                                    embeddedSelector = string.Format(CultureInfo.InvariantCulture, EmbeddedIframeTemplate, _selector);
                                else
                                    embeddedSelector = string.Format(CultureInfo.InvariantCulture, EmbedElementFormatter, _selector, _originSelector) + ".contents()";
                            }

                            string subselector = string.Format(CultureInfo.InvariantCulture, RootSelectorTemplate, iFrameIndex);
                            childrenOfFrame.Add(new ControlOfHTMLElement(embeddedSelector, subselector, child));
                            iFrameIndex++;
                        }
                    }

                    return childrenOfFrame.ToArray();
                }
            }
                
            List<Control> children = new List<Control>();
            int index = 1;
            
            foreach(IHTMLElement child in _htmlElement.children)
            {
                IHTMLDOMNode childNode = child as IHTMLDOMNode;
                if (childNode != null && childNode.nodeType == 1)
                {
                    // The index advances only for element nodes, matching how :nth-child counts
                    // siblings.
                    string subselector = string.Format(CultureInfo.InvariantCulture, ChildSelectorTemplate, _selector, index);
                    // Children keep the parent's origin selector because they share its document.
                    children.Add(new ControlOfHTMLElement(_originSelector, subselector, child));
                    index++;
                }
            }

            return children.ToArray();
        }

        /// <summary>
        /// Only non-empty fields are written. The selector is wrapped as a jQuery call; for
        /// example, "body &gt; :nth-child(2)" with origin "$('#f').contents()" gives "$('body &gt;
        /// :nth-child(2)', $('#f').contents())".
        /// </summary>
        public override void ToXml(XmlElement xmlElement, ControlTreeContext context)
        {
            if (!string.IsNullOrEmpty(_runtimeId))
                xmlElement.SetAttribute(AttrRuntimeId, _runtimeId);
            if (!string.IsNullOrEmpty(_className))
                xmlElement.SetAttribute(AttrClassName, _className);
            if (!string.IsNullOrEmpty(_selector))
            {
                string selector = null;
                if (string.IsNullOrEmpty(_originSelector))
                    selector = string.Format(CultureInfo.InvariantCulture, ElementFormatter, _selector);
                else
                    selector = string.Format(CultureInfo.InvariantCulture, EmbedElementFormatter, _selector, _originSelector);
                xmlElement.SetAttribute(AttrSelector, selector);
            }
            if (_name != null)
                xmlElement.SetAttribute(AttrName, _name);
            if (_text != null)
                xmlElement.SetAttribute(AttrTextValue, _text);
            if (_value != null)
                xmlElement.SetAttribute(AttrValueValue, _value);
            if (_selection != null)
                xmlElement.SetAttribute(AttrSelectionValue, _selection);
        }

        public override void PushValue(string value, PushDataPattern pattern, int windowHandle)
        {
            // HTML elements in this tree accept no pushed values; every call throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scans the id from its end and rejects it at the first digit or hyphen. For example,
        /// "login" passes, while "item-3" and the empty string fail.
        /// </summary>
        static private bool DoesElementIdMakeSense(string elementid)
        {
            if (string.IsNullOrEmpty(elementid))
                return false;
            for (var i = elementid.Length - 1; i >= 0; i--)
            {
                var c = elementid[i];
                if (char.IsDigit(c) || c == '-')
                    return false;
            }

            return true;
        }
    }
}
