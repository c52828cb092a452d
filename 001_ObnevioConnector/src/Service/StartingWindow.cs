using Obnevio.Connector.Native;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service.Tasks;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// One watched top-level window and the buttons laid over it. The overlay and continue
    /// buttons live on the STA thread of the window's director; the methods called from the
    /// director's dispatcher (UpdateContent, ApplyProperties, the loading mark...) run there, the
    /// others on the window manager's or the service's threads. Background flows of the window run
    /// as task operators whose notifications show on their button.
    /// </summary>
    public class StartingWindow : IStartingWindowInfo, IFlowTrigger, IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.StartingWindow");

        private const uint EVENT_SYSTEM_MOVESIZEEND = 0x000B;
        private const uint EVENT_SYSTEM_MINIMIZEEND = 0x0017;
        private const uint EVENT_OBJECT_LOCATIONCHANGE = 0x800B;

        private readonly IOverlayControlDirectorFactory _factory;
        private readonly ITaskOperatorFactory _taskFactory;
        private readonly StartingWindowInfo _info;
        private readonly HashSet<string> _busyFlows = new HashSet<string>();
        private readonly List<OverlayControlResource> _overlayResources = new List<OverlayControlResource>();
        private readonly List<OverlayControlResource> _continueResources = new List<OverlayControlResource>();
        private readonly ConcurrentDictionary<string, TaskListener> _tasks = new ConcurrentDictionary<string, TaskListener>();
        private IframeWindowResource _iframe;
        private bool _reload = true;
        private bool _terminateEnabled = true;
        private bool _disposed;

        /// <summary>
        /// Raised with the handle when the window is found gone, so the manager drops it.
        /// </summary>
        public event Action<int> WindowUnavailable;

        public StartingWindow(StartingWindowInfo info, IOverlayControlDirectorFactory factory, ITaskOperatorFactory taskFactory)
        {
            _info = info.Copy();
            _factory = factory;
            _taskFactory = taskFactory;
        }

        public int WindowHandle => _info.WindowHandle;

        public List<OverlayControlResource> OverlayResources => _overlayResources;

        public string WindowUrl => _info.URL;

        public void UpdateStartingWindowInfo(string processName, string className, string title, string url)
        {
            lock (_info)
            {
                _info.ProcessName = processName;
                _info.ClassName = className;
                _info.WindowTitle = title;
                _info.URL = url;
            }
        }

        /// <summary>
        /// A copy of the window's details; false (and WindowUnavailable) once the window is gone.
        /// </summary>
        public bool TryGetWindowInfo(out StartingWindowInfo info)
        {
            lock (_info)
            {
                info = _info.Copy();
            }
            if (!_disposed && Methods.GetWindowRect(new IntPtr(WindowHandle), out RECT rect))
                return true;
            info = null;
            if (!_disposed)
                WindowUnavailable?.Invoke(WindowHandle);
            return false;
        }

        /// <summary>
        /// The window changed (shown, activated, retitled or the profiles reloaded): its buttons are
        /// worked out again.
        /// </summary>
        public void NotifyStatusChange()
        {
            if (_disposed) return;
            _factory.GetOverlayControlDirector(this).UpdateContentAndContinueContent(this, false);
        }

        /// <summary>
        /// The next content update builds the buttons anew even when the same flows are shown.
        /// </summary>
        public void MarkReload()
        {
            _reload = true;
        }

        /// <summary>
        /// Raw accessibility event of the window: moving, resizing or restoring it moves the
        /// buttons.
        /// </summary>
        public void Notify(uint accEvent)
        {
            if (_disposed || (_overlayResources.Count == 0 && _continueResources.Count == 0)) return;
            if (accEvent == EVENT_OBJECT_LOCATIONCHANGE || accEvent == EVENT_SYSTEM_MOVESIZEEND || accEvent == EVENT_SYSTEM_MINIMIZEEND)
                _factory.GetOverlayControlDirector(this).ApplyProperties(this);
        }

        /// <summary>
        /// A flow (or background task) started or ended on the window. The window is idle while no
        /// flow of it is busy; the buttons are told on the director's thread, queued so that no
        /// caller holding the service's locks waits for it.
        /// </summary>
        public void UpdateFlowStatusInfo(bool idle, string flowId)
        {
            bool wasIdle;
            lock (_info)
            {
                wasIdle = _info.IsIdle;
                if (idle) _busyFlows.Remove(flowId);
                else _busyFlows.Add(flowId);
                _info.IsIdle = _busyFlows.Count == 0;
                if (_info.IsIdle) _terminateEnabled = true;
            }
            bool nowIdle = _info.IsIdle;
            ThreadPool.QueueUserWorkItem(s =>
            {
                if (_disposed) return;
                var director = _factory.GetOverlayControlDirector(this);
                director.UpdateFlowStatusInfo(this, flowId);
                // A follow-up flow may now wait on this window.
                if (nowIdle && !wasIdle)
                    director.UpdateContinueContent(this);
            });
        }

        #region Called on the director's thread

        public void UpdateContent(StartingWindowInfo info, ICollection<OverlayControlContent> contents)
        {
            if (_disposed) return;
            var director = _factory.GetOverlayControlDirector(this);
            if (_reload || !SameLayout(_overlayResources, contents.Select(c => OverlayControlResource.LayoutOf(c.Items.Select(i => i.Id), c.Items[0].XOffset, c.Items[0].YOffset, c.Items[0].Width, c.Items[0].Height))))
            {
                CloseControls(_overlayResources);
                foreach (var content in contents)
                {
                    var first = content.Items[0];
                    var control = director.CreateOverlayControl(WindowHandle);
                    var resource = new OverlayControlResource(control, content.Items.Select(i => i.Id), first.XOffset, first.YOffset, first.Width, first.Height);
                    control.Width = first.Width;
                    control.Height = first.Height;
                    control.SetFlowTrigger(this);
                    control.EnableDrag = first.EnableDrag;
                    control.EnableSplit = false;
                    control.UpdateItems(content, !resource.FlowIds.Any(IsBusy));
                    control.UpdateCustomIcon(first.CustomIcon);
                    control.DragCompleted += (s, e) => director.OnPositionChanged(MoveResource(resource), resource.FlowIds);
                    control.ResetButtonPosition += (s, e) => ResetResource(resource, director.GetPosition(resource.FlowIds[0]), r => director.OnPositionChanged(r, resource.FlowIds));
                    SetOwner(control);
                    _overlayResources.Add(resource);
                }
                _reload = false;
            }
            else
            {
                for (int i = 0; i < _overlayResources.Count; i++)
                    ((OverlayControl)_overlayResources[i].Control).UpdateItems(contents.ElementAt(i), !_overlayResources[i].FlowIds.Any(IsBusy));
            }
            UpdateTasks(info, contents.SelectMany(c => c.Items).Where(i => i.AutomaticallyBackgroundRun).ToList());
            ApplyProperties();
        }

        public void UpdateContinueContent(StartingWindowInfo info, ICollection<ContinueControlContent> contents)
        {
            if (_disposed) return;
            var director = _factory.GetOverlayControlDirector(this);
            if (SameLayout(_continueResources, contents.Select(c => OverlayControlResource.LayoutOf(c.Items.Select(i => i.Id), c.Items[0].XOffset, c.Items[0].YOffset, c.Items[0].Width, c.Items[0].Height))))
                return;
            CloseControls(_continueResources);
            foreach (var content in contents)
            {
                var first = content.Items[0];
                var control = new ContinueControl(WindowHandle);
                var resource = new OverlayControlResource(control, content.Items.Select(i => i.Id), first.XOffset, first.YOffset, first.Width, first.Height);
                control.Width = first.Width;
                control.Height = first.Height;
                control.SetFlowTrigger(this);
                control.EnableDrag = first.EnableDrag;
                control.UpdateItems(content, info.IsIdle);
                control.UpdateCustomIcon(null);
                control.DragCompleted += (s, e) => director.OnContinueCtrlPosChanged(MoveResource(resource), resource.FlowIds);
                control.ResetButtonPosition += (s, e) => ResetResource(resource, director.GetPosition(resource.FlowIds[0]), r => director.OnContinueCtrlPosChanged(r, resource.FlowIds));
                SetOwner(control);
                _continueResources.Add(resource);
            }
            ApplyContinueCtrlProperties();
        }

        public void UpdateUIFlowStatus(string flowId)
        {
            foreach (var resource in _overlayResources)
                ((OverlayControl)resource.Control).UpdateFlowStatus(!resource.FlowIds.Any(IsBusy));
            foreach (var resource in _continueResources)
                ((ContinueControl)resource.Control).UpdateWindowStatus(_info.IsIdle);
        }

        public void ApplyProperties()
        {
            Place(_overlayResources);
        }

        public void ApplyContinueCtrlProperties()
        {
            Place(_continueResources);
        }

        /// <summary>
        /// The running dots of the buttons show while a flow of the window runs with its loading
        /// mark.
        /// </summary>
        public void ShowLoadingMark()
        {
            foreach (var resource in _overlayResources)
            {
                var control = (OverlayControl)resource.Control;
                control.EnableDots = true;
                control.ShowDot();
            }
        }

        public void HideLoadingMark()
        {
            foreach (var resource in _overlayResources)
            {
                var control = (OverlayControl)resource.Control;
                control.EnableDots = false;
                control.HideDot();
                control.ToolTip = null;
            }
        }

        /// <summary>
        /// Shows the text of the step that runs as the tooltip of the window's buttons and returns
        /// it.
        /// </summary>
        public string UpdateLoadingMark(string loadingText)
        {
            foreach (var resource in _overlayResources)
                resource.Control.ToolTip = loadingText;
            return loadingText;
        }

        public void UpdateTerminateStatusInternal(bool enable)
        {
            _terminateEnabled = enable;
        }

        public void ShowOverlayIcon()
        {
            foreach (var resource in _overlayResources.Concat(_continueResources))
                resource.Control.Visibility = Visibility.Visible;
        }

        public void HideOverlayIcon()
        {
            foreach (var resource in _overlayResources.Concat(_continueResources))
                resource.Control.Visibility = Visibility.Hidden;
        }

        public void Close()
        {
            CloseControls(_overlayResources);
            CloseControls(_continueResources);
            if (_iframe != null)
            {
                _iframe.Close();
                _iframe = null;
            }
        }

        #endregion

        #region IFlowTrigger

        /// <summary>
        /// A background flow answers its last notification (sign in, open the results, search
        /// again); any other flow is started on the window.
        /// </summary>
        public void Trigger(string id)
        {
            TaskListener task;
            if (_tasks.TryGetValue(id, out task))
            {
                var last = task.Last;
                var command = last?.GetAssociatedCommand();
                if (command != null)
                    task.Operator.ExecuteCommand(command);
                else if (last == null || last.SupportRefresh)
                    task.Operator.Refresh();
                return;
            }
            _factory.GetOverlayControlDirector(this).TriggerFlow(id, this);
        }

        public void Terminate(ICollection<string> ids)
        {
            if (!_terminateEnabled) return;
            foreach (var id in ids)
            {
                TaskListener task;
                if (_tasks.TryGetValue(id, out task))
                    task.Operator.Cancel(false);
            }
            _factory.GetOverlayControlDirector(this).TerminateFlow(this, ids);
        }

        #endregion

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            foreach (var task in _tasks.Values)
                task.Operator.Stop(true);
            _tasks.Clear();
            _factory.GetOverlayControlDirector(this).Close(this);
        }

        private bool IsBusy(string flowId)
        {
            lock (_info)
            {
                return _busyFlows.Contains(flowId);
            }
        }

        private static bool SameLayout(List<OverlayControlResource> resources, IEnumerable<string> layouts)
        {
            return resources.Select(r => r.Layout).SequenceEqual(layouts);
        }

        /// <summary>
        /// Starts (or keeps) one task operator per background flow. Its key names the window's
        /// title and URL, so a window showing other content gets a new search and the old one is
        /// stopped.
        /// </summary>
        private void UpdateTasks(StartingWindowInfo info, List<OverlayControlItem> items)
        {
            string windowId = string.Format("|{0}|{1}|{2}", WindowHandle, info.WindowTitle, info.URL);
            foreach (var id in _tasks.Keys.ToList())
            {
                TaskListener task;
                if ((!items.Any(i => i.Id == id) || _tasks[id].WindowId != windowId) && _tasks.TryRemove(id, out task))
                    task.Operator.Stop(true);
            }
            foreach (var item in items.Where(i => !_tasks.ContainsKey(i.Id)))
            {
                try
                {
                    var task = new TaskListener(this, item, windowId, _taskFactory.CreateTaskOperator(item.Id, WindowHandle, windowId));
                    _tasks[item.Id] = task;
                    task.Operator.AddOrUpdateTaskNotificationListener(task);
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("fail to start the background flow {0}", item.Id), ex);
                }
            }
        }

        private void OnTaskMessage(TaskListener task, ITaskNotification message)
        {
            var resource = _overlayResources.FirstOrDefault(r => r.FlowIds.Contains(task.Item.Id));
            if (resource == null) return;
            resource.Control.Dispatcher.BeginInvoke((Action)(() =>
            {
                resource.Control.ToolTip = task.Item.Name + ": " + message.GetDisplayText(TaskText(message));
                if (task.Item.ShowIframe && !string.IsNullOrEmpty(message.ExtendWindowUrl))
                {
                    if (_iframe == null) _iframe = new IframeWindowResource(WindowHandle);
                    _factory.GetOverlayControlDirector(this).ShowExtendWindow(_iframe, message.ExtendWindowUrl, task.Item.Id + message.ExtendWindowUrl);
                }
            }));
        }

        private static string TaskText(ITaskNotification message)
        {
            if (message is SearchResultNotification || message is SearchResultFromWANotification) return Resources.STR_TASK_RESULTS;
            if (message is CredentialRequiredNotification) return Resources.STR_TASK_SIGNIN_REQUIRED;
            if (message is ErrorOccuredNotification) return Resources.STR_TASK_ERROR;
            if (message is AuthenticatingNotification) return Resources.STR_TASK_AUTHENTICATING;
            if (message is SearchingNotification) return Resources.STR_TASK_SEARCHING;
            return Resources.STR_TASK_LAUNCHING;
        }

        /// <summary>
        /// Owned by the watched window, a button stays just above it and is hidden with it.
        /// </summary>
        private void SetOwner(Window control)
        {
            new WindowInteropHelper(control).Owner = new IntPtr(WindowHandle);
        }

        private static void CloseControls(List<OverlayControlResource> resources)
        {
            foreach (var resource in resources)
                resource.Control.Close();
            resources.Clear();
        }

        /// <summary>
        /// Lays the buttons at their offsets from the window: a negative offset counts from the
        /// right or bottom edge. Screen pixels are turned into WPF units.
        /// </summary>
        private void Place(List<OverlayControlResource> resources)
        {
            if (resources.Count == 0) return;
            IntPtr hwnd = new IntPtr(WindowHandle);
            RECT rect;
            bool visible = Methods.GetWindowRect(hwnd, out rect) && Methods.IsWindowVisible(hwnd);
            foreach (var resource in resources)
            {
                if (!visible)
                {
                    resource.Control.Hide();
                    continue;
                }
                resource.Control.Left = ((resource.XOffset >= 0 ? rect.Left : rect.Right) + resource.XOffset) / ScreenDPIUtil.GetXDpiRatio();
                resource.Control.Top = ((resource.YOffset >= 0 ? rect.Top : rect.Bottom) + resource.YOffset) / ScreenDPIUtil.GetYDpiRatio();
                if (!resource.Control.IsVisible && !(resource.Control is ContinueControl && !_info.IsIdle))
                    resource.Control.Show();
            }
        }

        /// <summary>
        /// Takes the dragged position of a button as its new offset, measured from the same edges
        /// as before.
        /// </summary>
        private Rect MoveResource(OverlayControlResource resource)
        {
            RECT rect;
            if (!Methods.GetWindowRect(new IntPtr(WindowHandle), out rect)) return Rect.Empty;
            int left = Convert.ToInt32(resource.Control.Left * ScreenDPIUtil.GetXDpiRatio());
            int top = Convert.ToInt32(resource.Control.Top * ScreenDPIUtil.GetYDpiRatio());
            resource.XOffset = left - (resource.XOffset >= 0 ? rect.Left : rect.Right);
            resource.YOffset = top - (resource.YOffset >= 0 ? rect.Top : rect.Bottom);
            return new Rect(resource.XOffset, resource.YOffset, resource.Width, resource.Height);
        }

        private void ResetResource(OverlayControlResource resource, Rect original, Action<Rect> report)
        {
            if (original == Rect.Empty) return;
            resource.XOffset = Convert.ToInt32(original.X);
            resource.YOffset = Convert.ToInt32(original.Y);
            Place(new List<OverlayControlResource> { resource });
            report(original);
        }

        private class TaskListener : ITaskNotificationListener
        {
            private readonly StartingWindow _owner;

            public TaskListener(StartingWindow owner, OverlayControlItem item, string windowId, ITaskOperator taskOperator)
            {
                _owner = owner;
                Item = item;
                WindowId = windowId;
                Operator = taskOperator;
            }

            public OverlayControlItem Item { get; private set; }
            public string WindowId { get; private set; }
            public ITaskOperator Operator { get; private set; }
            public ITaskNotification Last { get; private set; }

            public void HandleMessage(ITaskNotification message)
            {
                Last = message;
                _owner.OnTaskMessage(this, message);
            }
        }
    }

    /// <summary>
    /// One button window laid over a watched window, the flows it offers and its offset.
    /// </summary>
    public class OverlayControlResource
    {
        public OverlayControlResource(Window control, IEnumerable<string> flowIds, int xOffset, int yOffset, int width, int height)
        {
            Control = control;
            FlowIds = flowIds.ToList();
            XOffset = xOffset;
            YOffset = yOffset;
            Width = width;
            Height = height;
            Layout = LayoutOf(FlowIds, xOffset, yOffset, width, height);
        }

        public Window Control { get; private set; }
        public List<string> FlowIds { get; private set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        internal string Layout { get; private set; }

        /// <summary>
        /// The flows and place of a button as built; the same text means the same button.
        /// </summary>
        internal static string LayoutOf(IEnumerable<string> flowIds, int xOffset, int yOffset, int width, int height)
        {
            return string.Join(";", flowIds) + "@" + xOffset + "," + yOffset + "," + width + "," + height;
        }
    }

    /// <summary>
    /// The side window that shows the web page of a background flow (its search results), docked
    /// at the right edge of the watched window. It lives on the director's thread.
    /// </summary>
    public class IframeWindowResource
    {
        private readonly int _handle;
        private Window _window;
        private WebBrowser _browser;
        private string _shown;

        public IframeWindowResource(int handle)
        {
            _handle = handle;
        }

        public void ShowExtendWindowOfFlow(string flowIdWithUrl, string url)
        {
            if (_window == null)
            {
                _browser = new WebBrowser();
                _window = new Window { Content = _browser, Width = 420, ShowInTaskbar = false, ShowActivated = false };
                _window.Closed += (s, e) => { _window = null; _shown = null; };
                new WindowInteropHelper(_window).Owner = new IntPtr(_handle);
            }
            RECT rect;
            if (Methods.GetWindowRect(new IntPtr(_handle), out rect))
            {
                _window.Left = rect.Right / ScreenDPIUtil.GetXDpiRatio();
                _window.Top = rect.Top / ScreenDPIUtil.GetYDpiRatio();
                _window.Height = Math.Max(200, (rect.Bottom - rect.Top) / ScreenDPIUtil.GetYDpiRatio());
            }
            if (_shown != flowIdWithUrl)
            {
                _browser.Navigate(url);
                _shown = flowIdWithUrl;
            }
            _window.Show();
        }

        public void Close()
        {
            _window?.Close();
        }
    }

    /// <summary>
    /// Holds the window state provider that the service hands to every flow.
    /// </summary>
    public class StartingWindowStateProviderFactory
    {
        private static StartingWindowStateProviderFactory _instance;
        private readonly IStartingWindowStateProvider _provider;

        private StartingWindowStateProviderFactory(IStartingWindowStateProvider provider)
        {
            _provider = provider;
        }

        public static void Initial(IStartingWindowStateProvider provider)
        {
            _instance = new StartingWindowStateProviderFactory(provider);
        }

        public static StartingWindowStateProviderFactory GetInstance()
        {
            return _instance;
        }

        public IStartingWindowStateProvider GetWindowStateProvider()
        {
            return _provider;
        }
    }
}
