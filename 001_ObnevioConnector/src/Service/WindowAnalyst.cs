/*
 * Holds the analysis state of one window at a time. Prepare clears the previous state, then picks
 * one source: OCR parameters alone, a Chrome debugger wrapper, a Firefox debugger tab, or an XML
 * snapshot of the UI Automation tree with its root control. GetRectFromPoint and GetFromRect store
 * each hit under a fresh GUID, and GeneratePath turns that id back into a ControlEntity. Chrome
 * hits are kept by the wrapper itself, so Chrome ids go straight to it. ClearAll and Dispose
 * release the debuggers and drop every hit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;
using Obnevio.Connector.FirefoxRemoteDebugging;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Service.OCR;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Analyses one window for the wizard: maps screen points (or, for OCR, drawn rectangles) to controls and turns
    /// a control into the path a step stores. Pages of Chrome and Firefox are analysed through their remote
    /// debuggers when the web is preferred; every other window through its UI Automation tree.
    /// </summary>
    internal class WindowAnalyst : IWindowAnalyst, IDisposable
    {
        /// <summary>
        /// The condition given to OCR regions and web blocks, which are not located through the XML
        /// tree.
        /// </summary>
        private const string RootCondition = "/Root[1]";

        private IntPtr _handle;
        private ControlTreeContext _treeContext;
        private ControlOfAutomationElement _root;
        private XmlDocument _document;
        private ChromeDebuggerWrapper _chrome;
        private Firefox _firefox;
        private FirefoxDebugger _firefoxDebugger;
        /// <summary>
        /// The page pane's rectangle on screen, used to convert screen points to page coordinates
        /// and back.
        /// </summary>
        private Rect _firefoxPane;
        private LFCOCRParameters _ocrParameters;
        /// <summary>
        /// Each value is a Rect, an HTMLBlock or an XmlElement, and GeneratePath branches on that
        /// type.
        /// </summary>
        private readonly Dictionary<string, object> _hits = new Dictionary<string, object>();

        public LFCWindowAnalyseMode AnalyseMode { get; private set; }

        /// <summary>
        /// For OCR the argument holds the OCR parameters of the flow.
        /// </summary>
        public void Prepare(IntPtr handle, string browserUrl, LFCWindowAnalyseMode mode, object argument = null)
        {
            ClearAll();
            _handle = handle;
            AnalyseMode = mode;
            if (mode == LFCWindowAnalyseMode.OCR)
            {
                // A null argument, or one of another type, falls back to the default OCR
                // parameters.
                _ocrParameters = argument as LFCOCRParameters ?? LFCOCRParameters.OcrParameters;
                return;
            }
            ControlTreeConverter converter = new ControlTreeConverter(false);
            _treeContext = converter.PreProcessingRoot(handle, mode == LFCWindowAnalyseMode.JS ? AnalystMode.PreferWeb : AnalystMode.Automation);
            // A URL passed in wins over the one read from the window.
            string url = string.IsNullOrEmpty(browserUrl) ? _treeContext.BrowserUrl : browserUrl;
            if (_treeContext.UseChromeRemoteDebugger)
            {
                _chrome = new ChromeDebuggerWrapper(_treeContext.RootWindow, url, _treeContext.ChromeClient);
                _chrome.CheckJquery();
                return;
            }
            if (_treeContext.UseFirefoxRemoteDebugger)
            {
                PrepareFirefox(handle, string.IsNullOrEmpty(url) ? AutomationUIUtil.GetFirefoxUrl(_treeContext.RootWindow) : url);
                return;
            }
            // Only this branch builds the XML document and the root, so GetRectFromPoint returns
            // false in OCR mode.
            _document = converter.Execute(_treeContext.AnalyzeRoot, _treeContext);
            _root = new ControlOfAutomationElement(_treeContext.AnalyzeRoot, Control.DefaultRuntimeId_Root);
        }

        private void PrepareFirefox(IntPtr handle, string url)
        {
            _firefoxDebugger = ControlWork.OpenFirefoxTab(url, out _firefox);
            _firefoxPane = WindowHelpers.GetFirefoxPaneFromWindow(handle);
        }

        public bool GetRectFromPoint(int x, int y, out Rect rect, out string rid, bool writableControl = false)
        {
            rect = Rect.Empty;
            rid = null;
            if (_chrome != null)
                return _chrome.GetRectFromPoint(x, y, out rect, out rid);
            if (_firefoxDebugger != null)
            {
                // The block is searched in page coordinates. With the pane at (100, 80), the point
                // (150, 200) becomes (50, 120), and the block's position has the pane's offset
                // added back below.
                HTMLBlock block = _firefoxDebugger.Find(x - (int)_firefoxPane.Left, y - (int)_firefoxPane.Top);
                if (block == null)
                    return false;
                rect = new Rect(block.X + _firefoxPane.Left, block.Y + _firefoxPane.Top, block.Width, block.Height);
                rid = Remember(block);
                return true;
            }
            if (_root == null)
                return false;
            XmlElement node = _root.LookupTopDown(x, y, _document.DocumentElement, _treeContext);
            // A control to write to must have a pattern that takes a value.
            if (node == null || (writableControl && ChosenPattern(node) == PushDataPattern.None))
                return false;
            // Missing attributes read as 0. The clamp keeps the last two values non-negative,
            // since a Rect cannot have a negative width or height.
            rect = new Rect(Int(node, Control.AttrLeft), Int(node, Control.AttrTop), Math.Max(0, Int(node, Control.AttrRight)), Math.Max(0, Int(node, Control.AttrBottom)));
            rid = Remember(node);
            return true;
        }

        /// <summary>
        /// An OCR region drawn on the screen.
        /// </summary>
        public bool GetFromRect(Rect rect, out string rid)
        {
            rid = null;
            // A region narrower or lower than one unit, e.g. 0.5 wide, is rejected.
            if (AnalyseMode != LFCWindowAnalyseMode.OCR || rect.IsEmpty || rect.Width < 1 || rect.Height < 1)
                return false;
            rid = Remember(rect);
            return true;
        }

        public ControlEntity GeneratePath(string runtimeId)
        {
            // Chrome ids live in the wrapper, so they are never looked up in _hits.
            if (_chrome != null)
                return _chrome.GeneratePath(runtimeId);
            object hit;
            // Ids from before the last ClearConflict or ClearAll are no longer found.
            if (runtimeId == null || !_hits.TryGetValue(runtimeId, out hit))
                return null;
            ControlEntity entity = new ControlEntity();
            // Unboxing copies the struct, so the Offset below leaves the stored hit unchanged.
            if (hit is Rect)
            {
                // The region is kept relative to the window, whose snapshot the OCR reads.
                Rect region = (Rect)hit;
                Rect window = Methods.GetWindowRect(_handle);
                // Example: with the window at (200, 100), a region at (250, 130, 40, 20) is stored
                // as (50, 30, 40, 20).
                region.Offset(-window.Left, -window.Top);
                entity.Condition = RootCondition;
                // Invariant culture keeps the string the same whatever the user's culture is.
                entity.RegionRect = region.ToString(CultureInfo.InvariantCulture);
                return entity;
            }
            HTMLBlock block = hit as HTMLBlock;
            if (block != null)
            {
                entity.Condition = RootCondition;
                entity.ControlType = block.TagName;
                entity.CssSelector = block.CssPath;
                AddProperty(entity, LFCControlProperty.Text, block.Text);
                AddProperty(entity, LFCControlProperty.Value, block.Value);
                AddProperty(entity, LFCControlProperty.Selection, block.SelectionValue);
                if (!string.IsNullOrEmpty(block.Name))
                    AddProperty(entity, LFCControlProperty.Label, block.Name);
                entity.PatternToPushData = PushDataPattern.Javascript;
                return entity;
            }
            XmlElement node = (XmlElement)hit;
            entity.Condition = XPathOf(node);
            entity.ControlType = node.Name;
            // The property is true whenever the structure attribute is present, whatever its
            // value.
            entity.IsStructure = node.HasAttribute(Control.AttrStructure);
            entity.PatternToPushData = ChosenPattern(node);
            AddAttribute(entity, node, LFCControlProperty.Label, Control.AttrName);
            AddAttribute(entity, node, LFCControlProperty.Text, Control.AttrTextValue);
            AddAttribute(entity, node, LFCControlProperty.Value, Control.AttrValueValue);
            AddAttribute(entity, node, LFCControlProperty.Selection, Control.AttrSelectionValue);
            AddAttribute(entity, node, LFCControlProperty.SelectionItem, Control.AttrSelectionItemValue);
            AddAttribute(entity, node, LFCControlProperty.Toggle, Control.AttrToggleValue);
            return entity;
        }

        public void SaveXmlDocument(string path)
        {
            if (_document != null)
                _document.Save(path);
        }

        /// <summary>
        /// Forgets the controls hit so far.
        /// </summary>
        public void ClearConflict()
        {
            // Clears only the hit ids; the tree and the debuggers stay until ClearAll.
            _hits.Clear();
        }

        public void ClearAll()
        {
            ClearConflict();
            _document = null;
            _root = null;
            _treeContext = null;
            if (_chrome != null)
                _chrome.Dispose();
            _chrome = null;
            if (_firefoxDebugger != null)
                _firefoxDebugger.Dispose();
            _firefoxDebugger = null;
            if (_firefox != null)
                _firefox.Dispose();
            _firefox = null;
        }

        public void Dispose()
        {
            ClearAll();
        }

        /// <summary>
        /// Gives null for UI Automation trees and in OCR mode.
        /// </summary>
        public string EvaluateJavascriptAsString(string javascript)
        {
            if (_chrome != null)
                return _chrome.EvaluateJavascriptAsString(javascript);
            if (_firefoxDebugger != null)
                return _firefoxDebugger.EvaluateResult(javascript);
            return null;
        }

        /// <summary>
        /// For OCR the text of the whole window; no tokens otherwise.
        /// </summary>
        public ICollection<LFCWindowTokenItem> GetWindowTokens()
        {
            List<LFCWindowTokenItem> tokens = new List<LFCWindowTokenItem>();
            if (AnalyseMode != LFCWindowAnalyseMode.OCR)
                return tokens;
            IntPtr syncHandle;
            // The OCR reads a fresh capture of the window each time this is called, not the state
            // kept by Prepare.
            WindowSnapshot snapshot = new WindowCapture().Capture(_handle, out syncHandle);
            SnapshotOCRSource source = SnapshotOCRSource.Create(snapshot);
            OCROutput output = OCREngine.Load().Run(source, new OCROutputOptions { Part = OCROutputPart.Text, WorkDirectory = source.GetWorkingDirectory() }, _ocrParameters);
            tokens.Add(new LFCWindowTokenItem(LFCBuiltInStep.OcrRegion, LFCWindowToken.ScreenText, output.Text));
            return tokens;
        }

        private string Remember(object hit)
        {
            // A new GUID per hit keeps ids unique, so two hits on the same control get different
            // ids.
            string rid = Guid.NewGuid().ToString();
            _hits[rid] = hit;
            return rid;
        }

        private static int Int(XmlElement node, string attribute)
        {
            int value;
            // A missing attribute comes back as an empty string, which fails to parse and gives 0.
            return int.TryParse(node.GetAttribute(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static PushDataPattern ChosenPattern(XmlElement node)
        {
            // A missing or unreadable attribute gives the enum value 0.
            return (PushDataPattern)Int(node, Control.AttrChosenPattern);
        }

        /// <summary>
        /// The absolute path of the node, each step numbered among the siblings of the same name, e.g.
        /// "/Root[1]/Pane[1]/Edit[2]".
        /// </summary>
        private static string XPathOf(XmlElement node)
        {
            string path = string.Empty;
            // The loop stops at the document element, whose parent is the XmlDocument and not an
            // XmlElement, so the path starts at the root element.
            for (; node != null; node = node.ParentNode as XmlElement)
            {
                int index = 1;
                // Index counts earlier siblings of the same name: an Edit with one Edit before it
                // among its siblings becomes Edit[2].
                for (XmlNode sibling = node.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
                {
                    if (sibling.Name == node.Name)
                        index++;
                }
                path = string.Format(CultureInfo.InvariantCulture, "/{0}[{1}]{2}", node.Name, index, path);
            }
            return path;
        }

        private static void AddAttribute(ControlEntity entity, XmlElement node, LFCControlProperty property, string attribute)
        {
            if (node.HasAttribute(attribute))
                AddProperty(entity, property, node.GetAttribute(attribute));
        }

        private static void AddProperty(ControlEntity entity, LFCControlProperty property, string value)
        {
            // Null values are skipped, but empty strings are kept as properties.
            if (value != null)
                entity.Properties.Add(new Tuple<LFCControlProperty, string>(property, value));
        }
    }
}
