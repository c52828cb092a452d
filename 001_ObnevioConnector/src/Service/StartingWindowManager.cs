/*
 * Tracks top-level desktop windows that may start a flow and keeps one StartingWindow per handle
 * that passes a size, visibility and UI Automation check. Create, show, hide, change, activate,
 * destroy and reload events are queued from several sources (an initial window enumeration, the
 * WindowEventDispatcher, StartingWindow callbacks and public callers) and run in order on one
 * dedicated worker thread. The per-handle dictionary is shared by that thread and the public
 * methods, which forward flow status, accessibility events and loading-mask or overlay-icon
 * requests to the matching window's overlay director. Dispose must run last: it stops the
 * dispatcher and the worker thread before disposing every tracked window.
 */
using Obnevio.Connector.Flows;
using Obnevio.Connector.Native;
using Obnevio.Connector.Service.Tasks;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;

namespace Obnevio.Connector.Service
{
    public class StartingWindowManager : IWindowObserver, IFlowLoadingMaskProvider, IDisposable, IStartingWindowStateProvider
    {
        static readonly LogWrapper log = LogWrapper.GetLogger("Svc.StartingWindowManager");

        bool _disposed = false;

        private object _lockQueryWindow = new object();

        /// <summary>
        /// Tracked windows keyed by native handle. Entries are added and removed on the worker
        /// thread and read by the public overlay and status methods from any thread.
        /// </summary>
        private ConcurrentDictionary<int, StartingWindow> _allDecoratedWindows;

        private IOverlayControlDirectorFactory _factory;
        private ITaskOperatorFactory _taskFactory;
        private WindowEventDispatcher _dispatcher;

        /// <summary>
        /// Task raises this event when a window activated, 
        /// and the entire application must use "LaseficheTask.ForegroundHwnd" to 
        /// get the window which will be handled by starting subscription,
        /// The use case scenario is, a starting subscription can be started by this window.
        /// </summary>
        public event EventHandler<WindowActivatedEventArgs> WindowActivated;

        /// <summary>
        /// Pending window events. Every producer only enqueues, and ThreadProc is the only
        /// consumer, so events are handled one at a time in arrival order.
        /// </summary>
        private ConcurrentQueue<WindowEvent> _windowEventQueue;

        /// <summary>
        /// Signalled by Dispose to make ThreadProc return. It is disposed only after the thread has
        /// been joined.
        /// </summary>
        private ManualResetEvent _stoppingThreadEvent;
        private Thread _threadProcessWindow;

        /// <summary>
        /// Only queues work and starts threads, so the caller is not blocked by UI Automation
        /// queries. Existing windows are enumerated on the thread pool, and only when overlay
        /// controls are enabled; otherwise windows are tracked only as later events arrive.
        /// </summary>
        public StartingWindowManager(IOverlayControlDirectorFactory factory, ITaskOperatorFactory taskFactory)
        {
            _factory = factory;
            _taskFactory = taskFactory;
            _allDecoratedWindows = new ConcurrentDictionary<int, StartingWindow>();
            _windowEventQueue = new ConcurrentQueue<WindowEvent>();
            _stoppingThreadEvent = new ManualResetEvent(false);
            _dispatcher = new WindowEventDispatcher(this);
            if (factory.OverlayControlEnabled())
            {
                ThreadPool.QueueUserWorkItem(EnumExistingWindowsProc);
            }

            _threadProcessWindow = new Thread(ThreadProc);
            // AboveNormal priority keeps the queue draining promptly when window events arrive
            // quickly.
            _threadProcessWindow.Priority = ThreadPriority.AboveNormal;
            _threadProcessWindow.Start();
        }

        /// <summary>
        /// Handles that are not tracked are ignored without logging.
        /// </summary>
        public void UpdateFlowStatus(int hwnd, string flowId, bool idle)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hwnd, out window))
            {
                log.InfoFormat("the hwnd {0} idle? {1}", hwnd, idle);
                window.UpdateFlowStatusInfo(idle, flowId);
            }
        }

        /// <summary>
        /// Handle 0 is used because a reload applies to every tracked window rather than to one
        /// handle.
        /// </summary>
        public void SendReloadMessage()
        {
            _windowEventQueue.Enqueue(new WindowEvent() { Handle = 0, Type = WindowEventType.Reload });
        }

        /// <summary>
        /// Called by InitializeManager.Stop To dispose Manager(In this case StartingWindowManager).
        /// </summary>
        public void Dispose()
        {
            log.Info("disposing");
            Dispose(true);
            log.Info("disposed");
        }

        /// <summary>
        /// StartingWindowManager override Disposed method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, because the whole body is skipped once _disposed
            // is set.
            if (!_disposed)
            {
                if (disposing)
                {
                    // dispose managed resources.
                    WindowActivated = null;

                    // The dispatcher is disposed before the worker thread is stopped, so no
                    // dispatcher-driven event is queued after the thread has exited.
                    if (_dispatcher != null)
                    {
                        _dispatcher.Dispose();
                        _dispatcher = null;
                    }

                    if (_stoppingThreadEvent != null)
                    {
                        // Join blocks until ThreadProc notices the signal, either after finishing
                        // its current event or during its 100 ms idle wait. Any events still
                        // queued are left unprocessed.
                        _stoppingThreadEvent.Set();
                        if (_threadProcessWindow != null)
                        {
                            _threadProcessWindow.Join();
                            _threadProcessWindow = null;
                        }
                    }

                    // The event is disposed only after Join, because ThreadProc calls WaitOne on
                    // it until it returns.
                    if (_stoppingThreadEvent != null)
                    {
                        _stoppingThreadEvent.Dispose();
                        _stoppingThreadEvent = null;
                    }

                    // Windows are disposed only after the worker thread has stopped, so none can
                    // be re-added while the dictionary is being cleared.
                    foreach (StartingWindow window in _allDecoratedWindows.Values)
                    {
                        window.Dispose();
                    }
                    _allDecoratedWindows.Clear();
                }

                // there are no unmanaged resources to release.
            }

            _disposed = true;
        }

        /// <summary>
        /// Only enqueues the event. The matching work, including UI Automation queries, runs later
        /// on the worker thread.
        /// </summary>
        public void OnWindowEvent(WindowEventType type, int hWnd)
        {
            _windowEventQueue.Enqueue(new WindowEvent() { Handle = hWnd, Type = type });
        }

        #region Implement IWindowObserver

        /// <summary>
        /// Called by _dispatcher,  when a window's accessible events happend. 
        /// </summary>
        public void Notify(IntPtr winEventHookHandle, uint accEvent, int windowHandle, int objectId, int childId, uint eventThreadId, uint eventTimeInMilliseconds)
        {
            // Accessibility events for handles that are not tracked are dropped. Only the event id
            // is passed on to the StartingWindow.
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(windowHandle, out window))
            {
                if (window != null)
                    window.Notify(accEvent);
            }
        }

        #endregion Implement IWindowObserver

        #region Implement flow overlay controls 

        public void ShowLoadingMark(int hWnd)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hWnd, out window))
            {
                if (window != null)
                {
                    var director = _factory.GetOverlayControlDirector(window);
                    if (director != null)
                        director.ShowLoadingMark(window);
                }
            }
        }

        public void HideLoadingMark(int hWnd)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hWnd, out window))
            {
                if (window != null)
                {
                    var director = _factory.GetOverlayControlDirector(window);
                    if (director != null)
                        director.HideLoadingMark(window);
                }
            }
        }

        /// <summary>
        /// Returns the director's result for a tracked window that has a director; otherwise
        /// returns loadingTxt unchanged.
        /// </summary>
        public string UpdateLoadingMark(int hWnd, string loadingTxt)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hWnd, out window))
            {
                if (window != null)
                {
                    var director = _factory.GetOverlayControlDirector(window);
                    if (director != null)
                        return director.UpdateLoadingMark(window, loadingTxt);
                }
            }

            return loadingTxt;
        }

        public void DisableTerminateStatus(int hWnd)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hWnd, out window))
            {
                if (window != null)
                {
                    var director = _factory.GetOverlayControlDirector(window);
                    if (director != null)
                        director.DisableTerminateStatus(window);
                }
            }
        }

        public void ShowOverlayIcon(int hWnd)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hWnd, out window))
            {
                if (window != null)
                {
                    var director = _factory.GetOverlayControlDirector(window);
                    if (director != null)
                        director.ShowOverlayIcon(window);
                }
            }
        }

        public void HideOverlayIcon(int hWnd)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryGetValue(hWnd, out window))
            {
                if (window != null)
                {
                    var director = _factory.GetOverlayControlDirector(window);
                    if (director != null)
                        director.HideOverlayIcon(window);
                }
            }
        }

        #endregion Implement flow overlay controls 

        private void EnumExistingWindowsProc(object state)
        {
            log.Info("enumerating all existing windows");
            try
            {
                // Each top-level window reported by EnumWindows is queued as Create through
                // EnumWindowCallback.
                Methods.EnumWindows(EnumWindowCallback, 0);
                IntPtr foregroundWnd = Methods.GetForegroundWindow();
                // When nothing is in the foreground, the walk starts from the desktop's first
                // child window instead.
                if (foregroundWnd == IntPtr.Zero)
                {
                    log.Info("there is no foreground window");
                    var desktopWnd = Methods.GetDesktopWindow();
                    if (desktopWnd != IntPtr.Zero)
                        foregroundWnd = Methods.GetWindow(desktopWnd, 5u); // GW_CHILD
                    else
                        log.Info("there is no desktop window");
                    if (foregroundWnd == IntPtr.Zero)
                    {
                        log.Info("could not find the starting window to enumerate");
                        return;
                    }
                }
                // Walks down the Z-order from the start window and queues Create for each window.
                // These handles overlap with the EnumWindows results, but repeated Create events
                // for one handle only refresh that window's info, because OnWindowStatusChanged
                // keeps the existing entry.
                for (IntPtr i = foregroundWnd; i != IntPtr.Zero; i = Methods.GetWindow(i, 2u)) // GW_HWNDNEXT
                {
                    _windowEventQueue.Enqueue(new WindowEvent() { Handle = i.ToInt32(), Type = WindowEventType.Create });
                }
            }
            catch (Exception ex)
            {
                log.Error("there is an error when enumerating existing windows.", ex);
            }
            log.Info("finish enumerating existing windows");
        }

        /// <summary>
        /// Returning true tells EnumWindows to continue with the next window.
        /// </summary>
        private bool EnumWindowCallback(int hwnd, int lParam)
        {
            _windowEventQueue.Enqueue(new WindowEvent() { Handle = hwnd, Type = WindowEventType.Create });
            return true;
        }

        /// <summary>
        /// Loops until the stop event is set. Non-blocking WaitOne(0) checks follow each handled
        /// event, and the loop waits up to 100 ms when the queue is empty.
        /// </summary>
        private void ThreadProc()
        {
            while (true)
            {
                WindowEvent evt;
                if (_windowEventQueue.TryDequeue(out evt))
                {
                    // A Create is paired with the next queued event. For example, with [Create 42,
                    // Destroy 42, Show 7] queued, the first two are dropped together and Show 7 is
                    // handled on the next pass. With [Create 42, Show 7], both are processed in
                    // order.
                    if (evt.Type == WindowEventType.Create)
                    {
                        WindowEvent evt2;
                        if (_windowEventQueue.TryDequeue(out evt2))
                        {
                            if (evt2.Handle == evt.Handle && evt2.Type == WindowEventType.Destroy)
                            {
                                // if Create and Destroy follow up, no need to run create.
                                continue;
                            }
                            // else process each event manually
                            ProcessEvent(evt);
                            ProcessEvent(evt2);
                            if (_stoppingThreadEvent.WaitOne(0))
                                return;

                            continue; // process sequentially.
                        }
                    }
                    // Reached for any event other than Create, and for a Create that has nothing
                    // queued behind it.
                    ProcessEvent(evt);
                    if (_stoppingThreadEvent.WaitOne(0))
                        return;
                }
                else
                {
                    if (_stoppingThreadEvent.WaitOne(100))
                        return;
                }
            }
        }

        private void ProcessEvent(WindowEvent evt)
        {
            log.DebugFormat("event {0}, hwnd: {1}", evt.Type, evt.Handle);
            switch (evt.Type)
            {
                case WindowEventType.Activate:
                    // The event's own handle is not used. The window that is in the foreground
                    // when the event is processed is refreshed and reported instead, and zero
                    // means there is none.
                    int fg = Methods.GetForegroundWindow().ToInt32();
                    if (fg != 0)
                    {
                        OnWindowStatusChanged(fg);
                        // Subscribers are invoked on the worker thread, so a slow handler delays
                        // every queued window event.
                        if (WindowActivated != null)
                            WindowActivated.Invoke(this, new WindowActivatedEventArgs(fg));
                    }
                    break;
                case WindowEventType.Create:
                case WindowEventType.Show:
                case WindowEventType.Hide:
                case WindowEventType.Change:
                    OnWindowStatusChanged(evt.Handle);
                    break;
                case WindowEventType.Destroy:
                    DestroyWindow(evt.Handle);
                    break;
                case WindowEventType.Reload:
                    OnWindowReloadChanged();
                    break;
            }
        }

        /// <summary>
        /// Flags every tracked window for reload and asks each one to re-evaluate its status.
        /// </summary>
        private void OnWindowReloadChanged()
        {
            foreach (StartingWindow window in _allDecoratedWindows.Values)
            {
                window.MarkReload();
                window.NotifyStatusChange();
            }
        }

        /// <summary>
        /// A window that fails the checks is not added. An entry already tracked under that handle
        /// is left unchanged and is not removed here.
        /// </summary>
        private void OnWindowStatusChanged(int handle)
        {
            StartingWindowInfo info = QueryStartingWindowInfo(handle);

            if (info == null)
                return; // no need to proceed.

            // A new StartingWindow is created only for an unseen handle and is subscribed to
            // WindowUnavailable. For a known handle the existing instance is kept, so its state
            // and subscriptions survive.
            StartingWindow window = _allDecoratedWindows.AddOrUpdate(handle, 
                (k) => {
                    StartingWindow sw = new StartingWindow(info
                        , _factory, _taskFactory);
                    sw.WindowUnavailable += OnWindowUnavailable;
                    return sw; 
                }
                , (k, v) => {
                    return v; 
                });

            // Runs for both new and existing windows, so the process, class, title and URL stay
            // current after title or navigation changes.
            window.UpdateStartingWindowInfo(info.ProcessName, info.ClassName, info.WindowTitle, info.URL);

            log.InfoFormat("notify window {0} changed", handle);
            window.NotifyStatusChange();
        }

        /// <summary>
        /// TryRemove makes a repeated Destroy for the same handle a no-op.
        /// </summary>
        private void DestroyWindow(int handle)
        {
            StartingWindow window;
            if (_allDecoratedWindows.TryRemove(handle, out window))
            {
                window.Dispose();
                log.InfoFormat("destroy hwnd {0}", handle);
            }
        } 

        /// <summary>
        /// Turns a failed or unsupported query into null, so callers only need a null check.
        /// </summary>
        private StartingWindowInfo QueryStartingWindowInfo(int handle)
        {
            StartingWindowInfo info = QueryWindowInfo(handle);

            if (!info.MonitorMe) 
                return null; // query failed or not able to monitor.

            return info;
        }

        /// <summary>
        /// Each check runs only while MonitorMe is still true, and the first failing check decides
        /// the result. Any exception also sets MonitorMe to false, for example when the owning
        /// process exits before GetProcessById.
        /// </summary>
        private StartingWindowInfo QueryWindowInfo(int handle)
        {
            StartingWindowInfo windowInfo = new StartingWindowInfo(handle);
            try
            {
                windowInfo.MonitorMe = true;

                IntPtr hWnd = new IntPtr(windowInfo.WindowHandle);

                RECT rect;
                if (!Methods.GetWindowRect(hWnd, out rect))
                    windowInfo.MonitorMe = false;

                // A window must be at least 240 pixels wide and 16 pixels high. For example, a
                // 200x400 window is rejected because 200 < 240.
                if (windowInfo.MonitorMe && (rect.Right - rect.Left < 240 || rect.Bottom - rect.Top < 16))
                    windowInfo.MonitorMe = false; // size of this window.

                if (windowInfo.MonitorMe)
                    windowInfo.MonitorMe = AutomationUIUtil.IsSupportedWindow(hWnd);

                if (windowInfo.MonitorMe)
                {
                    AutomationElement uiAE = AutomationUIUtil.FromHandle(hWnd); // cannot query some windows (WeiXin), need to check the exception.
                    if (uiAE == null)
                    {
                        windowInfo.MonitorMe = false; // it is not supported, let's skip it.
                    }
                    else
                    {
                        ControlType ctrlType = uiAE.Current.ControlType;

                        bool isWindowCtrlPatternAvailable = AutomationUIUtil.IsWindowPatternAvailable(uiAE);
                        // An element qualifies if it is a Window control type or exposes the
                        // window pattern.
                        if (ctrlType != ControlType.Window && !isWindowCtrlPatternAvailable)
                            windowInfo.MonitorMe = false; // it is not supported, let's skip it.
                        
                        bool isVisible = Methods.IsWindowVisible(hWnd);
                        if (!isVisible)
                        {
                            windowInfo.MonitorMe = false; // it is not visible. Skip.
                        }

                        // LF Connector's window to inform user that the application is closed
                        if (windowInfo.MonitorMe)
                        {
                            string aid = uiAE.Current.AutomationId;
                            if (!string.IsNullOrEmpty(aid) && aid.StartsWith("LFConnectorW"))
                                windowInfo.MonitorMe = false;
                        }

                        if (windowInfo.MonitorMe)
                        {
                            windowInfo.ClassName = uiAE.Current.ClassName;
                            windowInfo.WindowTitle = uiAE.Current.Name;
                            int pid = uiAE.Current.ProcessId;
                            using (Process proc = Process.GetProcessById(pid))
                            {
                                windowInfo.ProcessName = proc.ProcessName;
                                // A URL is read only when both the process name and the top-level
                                // class match one of the browser pairs. Otherwise URL keeps its
                                // default value from the constructor.
                                if (proc.ProcessName == AutomationUIUtil.IEProcessName && windowInfo.ClassName == "IEFrame")
                                    windowInfo.URL = AutomationUIUtil.GetIEUrl(proc.Id, uiAE);
                                else if (proc.ProcessName == AutomationUIUtil.ChromeProcessName && windowInfo.ClassName == "Chrome_WidgetWin_1")
                                    windowInfo.URL = AutomationUIUtil.GetChromeUrl(uiAE);
                                else if (proc.ProcessName == AutomationUIUtil.FirefoxProcessName && windowInfo.ClassName == "MozillaWindowClass")
                                    windowInfo.URL = AutomationUIUtil.GetFirefoxUrl(uiAE);
                                else if (proc.ProcessName == AutomationUIUtil.EdgeProcessName && windowInfo.ClassName == "ApplicationFrameWindow")
                                    windowInfo.URL = AutomationUIUtil.GetEdgeUrl(uiAE);
                                else if (proc.ProcessName == AutomationUIUtil.EdgeChromiumProcessName && windowInfo.ClassName == "Chrome_WidgetWin_1")
                                    windowInfo.URL = AutomationUIUtil.GetChromeUrl(uiAE);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Debug(string.Format("hwnd: {0}", handle), ex);
                windowInfo.MonitorMe = false;
            }

            return windowInfo;
        }

        /// <summary>
        /// Raised by a StartingWindow. It queues a Destroy rather than removing the window
        /// directly, so removal and Dispose happen on the worker thread in order with other events.
        /// </summary>
        private void OnWindowUnavailable(int handle)
        {
            WindowEvent evt = new WindowEvent();
            evt.Handle = handle;
            evt.Type = WindowEventType.Destroy;
            _windowEventQueue.Enqueue(evt);
        }

        #region Implement IStartingWindowStateProvider

        public StartingWindowState GetWindowState(int handle)
        {
            // Returns Unknown after Dispose has cleared the dispatcher.
            if (_dispatcher == null)
            {
                return StartingWindowState.Unknown;
            }

            IStartingWindowStateProvider provider = _dispatcher.GetStartingWindowStateProvider();
            StartingWindowState state = provider.GetWindowState(handle);
            // Only a Ready result is checked again. For the three known frame classes, the state
            // of the inner document child window replaces the frame's state.
            if (state == StartingWindowState.Ready)
            {
                AutomationElement uiAE = AutomationUIUtil.FromHandle(new IntPtr(handle));
                if (uiAE == null)
                {
                    state = StartingWindowState.Unknown; // cannot query some windows (WeiXin), unknown.
                }
                else
                {
                    string classname = uiAE.Current.ClassName;
                    if (classname == "IEFrame")
                    {
                        // it is tricky since on some windows, the rendering is not done yet.
                        // we need to figure out the document to see if it is already ready.
                        // here is a case we observed, the window is recreated sometimes reusing one's handle
                        // while doc id is not changed yet. I guess it is related to message queue clean.
                        IntPtr docView = FindChildWindowEx(new IntPtr(handle), @"Internet Explorer_Server");
                        state = provider.GetWindowState(docView.ToInt32());
                    }
                    else if (classname == "Chrome_WidgetWin_1")
                    {
                        // it is tricky since on some windows, the rendering is not done yet.
                        // we need to figure out the document to see if it is already ready.
                        // here is a case we observed, the window is recreated sometimes reusing one's handle
                        // while doc id is not changed yet. I guess it is related to message queue clean.
                        IntPtr docView = FindChildWindowEx(new IntPtr(handle), @"Chrome_RenderWidgetHostHWND");
                        state = provider.GetWindowState(docView.ToInt32());
                    }
                    else if (classname == "ApplicationFrameWindow")
                    {
                        // it is tricky since on some windows, the rendering is not done yet.
                        // we need to figure out the document to see if it is already ready.
                        // here is a case we observed, the window is recreated sometimes reusing one's handle
                        // while doc id is not changed yet. I guess it is related to message queue clean.
                        IntPtr docView = FindChildWindowEx(new IntPtr(handle), @"ApplicationFrameInputSinkWindow");
                        state = provider.GetWindowState(docView.ToInt32());
                    }
                }
            }
            log.DebugFormat("query window state of {0}: {1}", handle, state);
            return state;
        }

        /// <summary>
        /// Enumerates the child windows of hWndParent and returns the first whose class name
        /// matches windowClass, ignoring case. It returns IntPtr.Zero when none matches. Returning
        /// false from the callback stops the enumeration at the first match.
        /// </summary>
        private IntPtr FindChildWindowEx(IntPtr hWndParent, string windowClass)
        {
            IntPtr childWindow = IntPtr.Zero;
            Methods.EnumChildWindows(hWndParent, (hwnd, lParam) => {
                // Class names are read into a 256-character buffer.
                StringBuilder className = new StringBuilder(256);
                Methods.GetClassName(new IntPtr(hwnd), className, className.Capacity);
                if (string.Compare(className.ToString(), windowClass, true, CultureInfo.InvariantCulture) == 0)
                {
                    childWindow = new IntPtr(hwnd);
                    return false;
                }
                return true;
            }, 0);
            return childWindow;
        }

        /// <summary>
        /// One queued item: the window handle, or 0 for Reload, and the kind of event.
        /// </summary>
        private class WindowEvent
        {
            public int Handle;
            public WindowEventType Type;
        }

        #endregion Implement IStartingWindowStateProvider
    }

    /// <summary>
    /// Carries the foreground handle read when the Activate event was processed, which may differ
    /// from the handle that raised the event.
    /// </summary>
    public class WindowActivatedEventArgs : EventArgs
    {
        public int ActivatedHWnd { get; private set; }
        public WindowActivatedEventArgs(int handle)
        {
            ActivatedHWnd = handle;
        }
    }
}
