/*
 * Finds the top-level window under a screen point and reports facts about it. It uses Win32
 * WindowFromPoint and then climbs UI Automation parents until an element with a native handle
 * passes AutomationUIUtil.IsSupportedWindow. Windows of the current process are rejected and
 * remembered through _isSelf. GetCurrentBoundary caches the element it finds and returns its
 * bounding rectangle. CollectProperties either reuses that cached element or looks one up again,
 * builds an LFCWindowInfo with process name, title, class name and, for known browser processes,
 * the URL, and raises PropertiesCollected. The Internal methods are virtual so a derived element
 * type can replace both lookups.
 */
namespace Obnevio.Connector.WindowFinder
{
    using Obnevio.Connector.Native;
    using Obnevio.Connector.Utils;
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;

    /// <summary>
    /// encapsulate the whole logic of how to get
    /// the top window for a specified point and 
    /// collect those properties.
    /// </summary>
    public class LFCWindowElement
    {
        #region events

        /// <summary>
        /// Raised by CollectProperties with the window info and the cursor point used.
        /// </summary>
        public event EventHandler<PropertiesCollectedEventArgs> PropertiesCollected;

        #endregion

        #region fields

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.LFCWindowElement");

        /// <summary>
        /// Last element found by GetTopLevelWindow. It is shared between the boundary lookup and
        /// property collection, so a collection call that reuses the cache reports whatever window
        /// was last outlined. It may be null.
        /// </summary>
        private AutomationElement _cacheTopWindowElement;

        /// <summary>
        /// Cleared at the start of every lookup. It is set only when the window under the point
        /// belongs to this process, and is copied into LFCWindowInfo.IsSelf when no element is
        /// returned.
        /// </summary>
        private bool _isSelf;

        #endregion

        #region constructors

        public LFCWindowElement() { }

        #endregion

        #region methods

        /// <summary>
        /// get window title from the specified element.
        /// </summary>
        /// <param name="element">
        /// AutomationElement to get top window.
        /// </param>
        private static string GetTopLevelWindowTitle(AutomationElement element)
        {
            // Reads Name only if the element lists it among its supported properties. If it
            // doesn't, or any automation call fails, the result is an empty string.
            try
            {
                AutomationProperty[] props = element.GetSupportedProperties();

                // we are looking for the name property of UI element
                foreach (AutomationProperty property in props)
                {
                    if (AutomationElement.NameProperty == property)
                    {
                        return Convert.ToString(
                            element.GetCurrentPropertyValue(property));
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("there is an error to get top level window's title", e);
            }

            return string.Empty;
        }

        /// <summary>
        /// get top window for current cursor position.
        /// </summary>
        /// <param name="currentPoint">
        /// The Pos type indicates the current cursor position.
        /// </param>
        protected AutomationElement GetTopLevelWindow(Point currentPoint)
        {
            try
            {
                log.DebugFormat("trying to get window at ({0}, {1})", currentPoint.X, currentPoint.Y);
                // Reset here so a stale true from an earlier lookup can't leak into a later
                // result.
                _isSelf = false;

                // use WindowFromPoint to get the windows handler of current element.
                IntPtr handle = Methods.WindowFromPoint(
                    new POINT(Convert.ToInt32(currentPoint.X), Convert.ToInt32(currentPoint.Y)));

                AutomationElement element = AutomationElement.FromHandle(handle);

                // A lookup can return null here, and the method returns null in that case, without
                // setting _isSelf.
                if (element == null)
                {
                    log.DebugFormat("unable to get window element of {0}", handle);
                    return null;
                }

                // not collect the Connector properties
                if (element.Current.ProcessId == Process.GetCurrentProcess().Id)
                {
                    log.DebugFormat("window {0} belongs to Obnevio Connector", handle);
                    _isSelf = true;
                    return null;
                }

                // iterate parents to find the window handle which is valid and supported.
                while (true)
                {
                    // Reaching the desktop root or losing the parent chain ends the search, and
                    // the method falls through to returning null.
                    if (element == null || element == AutomationElement.RootElement)
                    {
                        break;
                    }

                    int wndHandle = element.Current.NativeWindowHandle;

                    // Elements without a native handle of their own report 0 and are skipped, so
                    // the climb continues until an ancestor window handle is accepted.
                    if (wndHandle != 0)
                    {
                        if (AutomationUIUtil.IsSupportedWindow(new IntPtr(wndHandle)))
                        {
                            log.DebugFormat("window {0} is found", wndHandle);
                            return element;
                        }
                    }

                    // Get next parent.
                    element = AutomationUIUtil.SafeGetParent(element);
                }
            }
            catch (Exception e)
            {
                log.Error("there is an error to get top level window", e);
            }

            log.DebugFormat("there is no window found at ({0}, {1})", currentPoint.X, currentPoint.Y);
            return null;
        }

        protected virtual bool GetCurrentBoundaryInternal(
                            Point curPos,
                            bool writableControl,
                            out Rect boundary)
        {
            boundary = Rect.Empty;
            // The cache is overwritten on every call, including with null, so it always matches
            // the boundary returned last.
            _cacheTopWindowElement = GetTopLevelWindow(curPos);
            if (_cacheTopWindowElement != null)
            {
                boundary = _cacheTopWindowElement.Current.BoundingRectangle;
            }

            log.DebugFormat("windows's boundary is ({0}, {1}, {2}, {3})", boundary.X, boundary.Y, boundary.Width, boundary.Height);

            // A window counts as found only if its rectangle isn't empty and both sides are at
            // least 0.1. A 200×0.05 rectangle therefore returns false but is still passed out in
            // boundary.
            return !(boundary.IsEmpty || boundary.Height < 0.1 || boundary.Width < 0.1);
        }

        protected virtual LFCWindowInfo CollectPropertiesInternal(
                                        Point curPos,
                                        bool tryUseCachedElement,
                                        bool writableControl)
        {
            // With tryUseCachedElement true, curPos is not used for the lookup. The result depends
            // entirely on the element cached by the last GetCurrentBoundaryInternal or uncached
            // collection.
            if (!tryUseCachedElement)
                _cacheTopWindowElement = GetTopLevelWindow(curPos);

            if (_cacheTopWindowElement != null)
            {
                // get information of process
                Process process = Process.GetProcessById(_cacheTopWindowElement.Current.ProcessId);

                // get diagnostic info of window
                string windowTitle = GetTopLevelWindowTitle(_cacheTopWindowElement);
                string windowClassName = AutomationUIUtil.GetCanonicClassName(_cacheTopWindowElement.Current.ClassName);

                // The browser check compares the process name with five names defined in
                // AutomationUIUtil. The Chromium-based Edge name reuses the Chrome URL reader.
                bool browser = process.ProcessName == AutomationUIUtil.IEProcessName
                                    || process.ProcessName == AutomationUIUtil.ChromeProcessName
                                    || process.ProcessName == AutomationUIUtil.FirefoxProcessName
                                    || process.ProcessName == AutomationUIUtil.EdgeProcessName
                                    || process.ProcessName == AutomationUIUtil.EdgeChromiumProcessName;

                string url = string.Empty;
                if (browser)
                {
                    if (process.ProcessName == AutomationUIUtil.IEProcessName)
                        url = AutomationUIUtil.GetIEUrl(process.Id, _cacheTopWindowElement);
                    else if (process.ProcessName == AutomationUIUtil.ChromeProcessName)
                        url = AutomationUIUtil.GetChromeUrl(_cacheTopWindowElement);
                    else if (process.ProcessName == AutomationUIUtil.FirefoxProcessName)
                        url = AutomationUIUtil.GetFirefoxUrl(_cacheTopWindowElement);
                    else if (process.ProcessName == AutomationUIUtil.EdgeProcessName)
                        url = AutomationUIUtil.GetEdgeUrl(_cacheTopWindowElement);
                    else if (process.ProcessName == AutomationUIUtil.EdgeChromiumProcessName)
                        url = AutomationUIUtil.GetChromeUrl(_cacheTopWindowElement);
                }

                // RuntimeId, Boundary and WindowHandle are not set here and keep their default
                // values.
                return new LFCWindowInfo
                {
                    ProcessName = process.ProcessName,
                    WindowName = windowTitle,
                    Url = url,
                    WindowClassName = windowClassName,
                    Element = _cacheTopWindowElement,
                    IsBrowser = browser
                };
            }
            else
                return new LFCWindowInfo
                {
                    IsSelf = _isSelf
                };
        }

        protected virtual void OnPropertiesCollected(PropertiesCollectedEventArgs args)
        {
            if (PropertiesCollected != null)
                PropertiesCollected(this, args);
        }

        /// <summary>
        /// Public entry points delegate to the virtual Internal methods so overrides take effect
        /// through them.
        /// </summary>
        public bool GetCurrentBoundary(Point curPos, bool writableControl, out Rect boundary)
        {
            return GetCurrentBoundaryInternal(curPos, writableControl, out boundary);
        }

        public void CollectProperties(Point curPos, bool tryUseCachedElement, bool writableControl)
        {
            LFCWindowInfo result = CollectPropertiesInternal(curPos, tryUseCachedElement, writableControl);
            // The base implementation never returns null, but an override may. A null result
            // raises no event.
            if (result != null)
            {
                log.DebugFormat("collect window information of {0}: isSelf {1}", result.WindowHandle, result.IsSelf);
                OnPropertiesCollected(new PropertiesCollectedEventArgs(result, curPos));
            }
        }

        #endregion methods
    }

    /// <summary>
    /// Pairs the collected window info with the cursor point that triggered the collection.
    /// </summary>
    public class PropertiesCollectedEventArgs : EventArgs
    {
        public Point CursorPosition { get; private set; }

        public LFCWindowInfo Info { get; private set; }

        public PropertiesCollectedEventArgs(LFCWindowInfo info, Point curPos)
        {
            CursorPosition = curPos;
            Info = info;
        }
    }

    /// <summary>
    /// When an element is found, every property except IsSelf, RuntimeId, Boundary and WindowHandle
    /// is filled by the base collector. When none is found, only IsSelf is set.
    /// </summary>
    public class LFCWindowInfo
    {
        public bool IsSelf
        {
            get;
            set;
        }

        public string ProcessName
        {
            get;
            set;
        }

        public string WindowName
        {
            get;
            set;
        }

        public string Url
        {
            get;
            set;
        }

        public string WindowClassName
        {
            get;
            set;
        }

        public AutomationElement Element
        {
            get;
            set;
        }

        public bool IsBrowser
        {
            get;
            set;
        }

        public string RuntimeId
        {
            get;
            set;
        }

        public Rect Boundary
        {
            get;
            set;
        }

        public int WindowHandle
        {
            get;
            set;
        }
    }
}
