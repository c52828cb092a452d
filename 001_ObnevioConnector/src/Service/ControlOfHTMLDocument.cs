/*
 * Represents the HTML document inside an Internet Explorer server window as a tree node whose
 * children are the body's element children. The constructor fetches the document from a window
 * handle, and Name and the runtime id are set only when a body exists. ProcessChildren wraps each
 * element child with a positional CSS selector, ToXml writes only the runtime id, and PushValue is
 * not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Obnevio.Connector.Utils;
using mshtml;

namespace Obnevio.Connector.Service
{
    internal class ControlOfHTMLDocument : Control
    {
        /// <summary>
        /// A handle of 0 leaves the document null, so Name is null and ProcessChildren returns
        /// nothing.
        /// </summary>
        public ControlOfHTMLDocument(int hwnd)
        {
            if (hwnd == 0)
            {
                return;
            }
            _htmlDoc = MSHtmlUtility.GetHTMLContent(new IntPtr(hwnd));
            if (_htmlDoc != null && _htmlDoc.body != null)
            {
                if (!string.IsNullOrEmpty(_htmlDoc.body.id))
                {
                    _runtimeId = _htmlDoc.body.id;
                }
                _name = "IEBody";
            }
        }

        public override string Name
        {
            get
            {
                return _name;
            }
        }

        public override Control[] ProcessChildren(ControlTreeContext context)
        {
            log.Info("start processing ie control");
            var list = new List<Control>();
            if (_htmlDoc != null && _htmlDoc.body != null)
            {
                // Only element nodes (nodeType 1) advance the counter, so the third element child
                // gets "body > :nth-child(3)".
                var num = 1;
                foreach (var obj in _htmlDoc.body.children)
                {
                    IHTMLElement ihtmlNode = (IHTMLElement)obj;
                    var ihtmlDomNode = ihtmlNode as IHTMLDOMNode;
                    if (ihtmlDomNode != null && ihtmlDomNode.nodeType == 1)
                    {
                        var cssQuery = string.Format(CultureInfo.InvariantCulture, SelectorTemplate, num);
                        list.Add(new ControlOfHTMLElement(null, cssQuery, ihtmlNode));
                        num++;
                    }
                }
            }
            log.Info("end processing ie control");
            return list.ToArray();
        }

        public override void ToXml(XmlElement xmlElement, ControlTreeContext context)
        {
            if (!string.IsNullOrEmpty(_runtimeId))
            {
                xmlElement.SetAttribute(AttrRuntimeId, _runtimeId);
            }
        }

        /// <summary>
        /// Values cannot be pushed into the document node itself.
        /// </summary>
        public override void PushValue(string value, PushDataPattern pattern, int windowHandle)
        {
            throw new NotSupportedException();
        }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ControlOfHTMLDocument");

        private const string SelectorTemplate = "body > :nth-child({0})";
        private string _name;

        private string _runtimeId;

        private IHTMLDocument2 _htmlDoc;
    }
}
