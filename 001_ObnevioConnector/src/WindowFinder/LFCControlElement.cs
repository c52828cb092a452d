namespace Obnevio.Connector.WindowFinder
{
    using Obnevio.Connector.Service;
    using System.Windows;
    using System.Windows.Automation;

    /// <summary>
    /// The control under the cursor inside the context's window, found by the context's lookup
    /// handler: its runtime id and boundary.
    /// </summary>
    public class LFCControlElement : LFCWindowElement
    {
        private readonly LFCWindowFinderContext _context;

        /// <summary>
        /// The control of the last lookup; null when none was found.
        /// </summary>
        private string _runtimeId;

        private Rect _boundary;

        public LFCControlElement(LFCWindowFinderContext context)
        {
            _context = context;
        }

        protected override bool GetCurrentBoundaryInternal(Point curPos, bool writableControl, out Rect boundary)
        {
            boundary = Rect.Empty;
            ILookupControlHandler lookup = _context.GetLookupControlHandler();
            if (lookup == null || !lookup.GetRectFromPoint((int)curPos.X, (int)curPos.Y, out boundary, out _runtimeId, writableControl || _context.GetIsWritableControl()))
            {
                _runtimeId = null;
                boundary = Rect.Empty;
            }
            _boundary = boundary;
            return !(boundary.IsEmpty || boundary.Height < 0.1 || boundary.Width < 0.1);
        }

        /// <summary>
        /// With tryUseCachedElement the control of the last lookup is reported.
        /// </summary>
        protected override LFCWindowInfo CollectPropertiesInternal(Point curPos, bool tryUseCachedElement, bool writableControl)
        {
            if (!tryUseCachedElement)
                GetCurrentBoundaryInternal(curPos, writableControl, out _);
            if (_runtimeId == null)
                return new LFCWindowInfo();
            AutomationElement window = _context.GetWindowElement();
            return new LFCWindowInfo
            {
                RuntimeId = _runtimeId,
                Boundary = _boundary,
                Element = window,
                WindowHandle = window == null ? 0 : window.Current.NativeWindowHandle
            };
        }
    }
}
