/*
 * Runs automation flows against desktop windows, driven by profile definitions, global hotkeys and
 * per-window overlay buttons. Enabled profiles are flattened into lookup tables keyed by flow id:
 * _allDefinedFlows for definitions, _flowHwndMapping for matched windows and _allHotkeys for key
 * combinations. CreateFlow registers each started flow in _runningFlows under its window handle,
 * and a one-second dispatcher timer removes finished flows and starts or offers their follow-up
 * flows. Profile watchers only record when something changed; the timer later raises
 * ProfileChanged, and ReloadProfile stops the timer, watchers and hooks, rebuilds the tables under
 * the _options lock, then restarts them in reverse order. Each watched window gets an
 * OverlayControlDirectoryImpl that computes its buttons from the shared tables and runs its UI on
 * a private STA dispatcher thread.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Obnevio.Connector.JABProxy;
using Obnevio.Connector.KeyboardMonitor;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service.Tasks;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The service passes itself to its collaborators through these interfaces: as the factory and
    /// tracker given to the window manager and task pool, and as the notification provider given to
    /// every flow it creates.
    /// </summary>
    internal class MonitorService : IOverlayControlDirectorFactory, ITaskOperatorFactory, ITaskWorkStatusTracker, IFlowStatusProvider, IBalloonNotificationProvider, IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger($"Svc.{nameof(MonitorService)}");

        /// <summary>
        /// Created and started in InitializeMonitorService, stopped and restarted around
        /// ReloadProfile, and stopped and set to null in Dispose. Start and Stop always happen
        /// under a lock on this object.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// UTC ticks of the most recent watcher change, or -1 when no change is waiting to be
        /// reported. OnProfileChanged sets it and the timer resets it to -1 once ProfileChanged has
        /// been raised.
        /// </summary>
        private long _lastChangedTick = -1;
        /// <summary>
        /// Dispatcher of the thread that built the service. Each FlowContext receives it, and every
        /// overlay thread copies its culture.
        /// </summary>
        private static Dispatcher _mainDispatcher;
        /// <summary>
        /// One director per watched window. GetOverlayControlDirector creates them lazily,
        /// RemoveOverlayControlDirector drops and disposes one, and Dispose disposes whatever
        /// remains.
        /// </summary>
        private ConcurrentDictionary<StartingWindow, OverlayControlDirectoryImpl> _dispatchers;

        private MonitorServiceOptions _options;
        /// <summary>
        /// Window handle to the flows started on it, with -1 used for flows that have no window.
        /// Every read and write happens under a lock on this dictionary. CreateFlow refuses a
        /// second flow for any handle other than -1 while an entry exists, so those lists hold a
        /// single flow.
        /// </summary>
        private Dictionary<int, List<FlowContext>> _runningFlows;
        /// <summary>
        /// Follow-up flows waiting to run, keyed by the id of the next flow and holding the context
        /// of the flow that finished. CreateFlow consumes an entry, TerminatePendingFlow drops one,
        /// and ReloadProfile and Dispose dispose all of them.
        /// </summary>
        private ConcurrentDictionary<string, PendingFlowContext> _pendingFlows;
        private Dictionary<int, FlowContext> _backgroundTasks;
        /// <summary>
        /// Receives flow status changes and reload messages, serves as each flow's loading mask
        /// provider, and reports window activation.
        /// </summary>
        private StartingWindowManager _decoratedWindowManager;
        private GlobalHotkeysHookListener _hotkeysListener;
        /// <summary>
        /// Handle of the last window reported as activated. OnHotkeyDown prefers this window when
        /// it is mapped to one of the pressed hotkey's flows.
        /// </summary>
        private int _activatedHWnd;
        /// <summary>
        /// Definitions of every flow in enabled profiles with valid app definitions, keyed by id.
        /// Hotkeys, overlay triggers, follow-ups and task operators all look up flows here.
        /// </summary>
        private ConcurrentDictionary<string, CALDADORFlowDef> _allDefinedFlows;
        /// <summary>
        /// Flow id to the handles of windows whose app definition currently matches. Entries are
        /// replaced with new lists through AddOrUpdate and never changed in place, so a list
        /// already handed to a reader stays stable.
        /// </summary>
        private ConcurrentDictionary<string, List<int>> _flowHwndMapping;
        /// <summary>
        /// Built with CALDADORHotkeyComparer, so two hotkey objects with the same key and modifiers
        /// share one list of flow ids, kept in profile order.
        /// </summary>
        private Dictionary<CALDADORHotkey, List<string>> _allHotkeys;


        /// <summary>
        /// Holds background task flows. The timer asks it to drop inactive tasks every tick, and
        /// ReloadProfile and Dispose clear it.
        /// </summary>
        private TaskFlowPool _taskFlowPool;
        /// <summary>
        /// When true, a hotkey only starts a flow if the active window is mapped to it. When false,
        /// the first mapped window is used instead.
        /// </summary>
        private bool _hotkeyOnFocusWindowOnly;
        /// <summary>
        /// When false, GetContent returns no overlay buttons, and a hotkey-started flow raises
        /// ActionTriggered even in the active window.
        /// </summary>
        private bool _overlayControlEnabled;
        /// <summary>
        /// Set by GetRunningFlowCount once no flow is running. From then on CreateFlow refuses new
        /// flows, and nothing in this class clears the flag.
        /// </summary>
        private bool _readyForDispose;
        /// <summary>
        /// When true, CreateFlow returns false and every timer tick raises ProductBetaExpired.
        /// </summary>
        private bool _productExpired;
        /// <summary>
        /// Watcher for the shared profile directory. It exists only when that directory is
        /// configured.
        /// </summary>
        private ProfileWatcher _allUsersProfileWatcher;
        /// <summary>
        /// Watcher for the current user's profile directory. It exists only when that directory is
        /// configured.
        /// </summary>
        private ProfileWatcher _personalProfileWatcher;
        /// <summary>
        /// One watcher per usable custom profile directory. ReloadProfile disposes and rebuilds the
        /// list, and it stays null when no custom directories are configured.
        /// </summary>
        private List<ProfileWatcher> _customProfileWatchers;

        /// <summary>
        /// Raised from the timer with a null argument once profile files have been quiet for
        /// IDLE_INTERVAL_IN_SECOND.
        /// </summary>
        public event EventHandler<EventArgs> ProfileChanged;
        /// <summary>
        /// Carries the name of a flow started by a hotkey. It is not raised when the flow runs in
        /// the active window while overlay buttons are shown.
        /// </summary>
        public event EventHandler<TriggerActionEventArgs> ActionTriggered;
        public event EventHandler<EventArgs> ProductBetaExpired;
        public event EventHandler<NotificationEventArgs> ActionNotified;

        private static readonly DateTime PRODUCT_EXPIRED_DATE = new DateTime(2015, 4, 1, 0, 0, 0, DateTimeKind.Local);

        /// <summary>
        /// Overlay button size used by OnPositionChanged when OriginalWinOffset gives no usable
        /// width and height.
        /// </summary>
        private const int DefaultOverlayHeight = 22;
        private const int DefaultOverlayWidth = 22;
        /// <summary>
        /// Default continue-button slot. The y value is multiplied by the slot number, so the first
        /// slot is at y 75, the second at 150 and the third at 225, each 150 wide and 64 high.
        /// </summary>
        private const int DefaultContinueX = -180;
        private const int DefaultContinueY = 75;
        private const int DefaultContinueHeight = 64;
        private const int DefaultContinueWidth = 150;

        /// <summary>
        /// Receives a RequireUserContinueFlowEventsArgs to prompt the user about a follow-up flow.
        /// The same args with a second argument of true are sent when a pending follow-up is
        /// consumed or dropped.
        /// </summary>
        private IRequireUserInputHandler _requireUserInputHandler;

        /// <summary>
        /// The handler is stored before initialization because InitializeMonitorService passes it
        /// to the TaskFlowPool.
        /// </summary>
        public MonitorService(MonitorServiceOptions options, IRequireUserInputHandler requireUserHandler)
        {
            _requireUserInputHandler = requireUserHandler;
            SetProductExpired();

            InitializeMonitorService(options);
        }



        private void SetProductExpired()
        {
        }

        /// <summary>
        /// Quiet period that must pass after the last watcher event before ProfileChanged is
        /// raised.
        /// </summary>
        private const int IDLE_INTERVAL_IN_SECOND = 1;

        /// <summary>
        /// Runs on the main dispatcher once a second in four phases. It removes finished flows
        /// under the _runningFlows lock and collects their follow-ups. Outside the lock it starts
        /// those follow-ups or prompts for them. It then trims the task pool and reports a settled
        /// profile change.
        /// </summary>
        private void OnDispatcherTimerTick(object sender, EventArgs e)
        {
            SetProductExpired();
            if (_productExpired)
            {
                if (ProductBetaExpired != null) ProductBetaExpired(null, null);
            }

            // Follow-up ids are collected here and acted on after the lock block, so bringing a
            // window to the foreground and prompting the user happen outside the lock.
            var pendingFlows = new List<string>();
            lock (_runningFlows)
            {
                // remove complete flows
                var keys = new int[_runningFlows.Count];
                // The keys are copied first because entries are removed inside the loop, and
                // enumerating Keys directly would throw once the dictionary changes.
                _runningFlows.Keys.CopyTo(keys, 0);
                foreach (var hwnd in keys)
                {
                    if (!_runningFlows.ContainsKey(hwnd))
                    {
                        continue;
                    }
                    var flows = _runningFlows[hwnd];
                    if (flows != null && flows.Count > 0)
                    {
                        // Walking backwards keeps earlier indexes valid while finished flows are
                        // removed from the same list.
                        for (var i = flows.Count - 1; i >= 0; i--)
                        {
                            var flow = flows[i];
                            if (flow.IsComplete)
                            {
                                var flowId = flow.FlowId;
                                log.InfoFormat("flows removed from memory, hwnd {0}, flowId {1}", hwnd, flowId);
                                _runningFlows[hwnd].Remove(flow);
                                // The emptied entry is dropped because CreateFlow refuses any
                                // handle that still has an entry; leaving it would block that
                                // window from running flows.
                                if (_runningFlows[hwnd].Count == 0)
                                {
                                    _runningFlows.Remove(hwnd);
                                }

                                // A follow-up is queued only when the flow succeeded and names a
                                // next flow that is still defined. AddOrUpdate lets the most
                                // recently finished flow's context replace any earlier entry for
                                // the same next id.
                                if (flow.RunSuccess && !string.IsNullOrEmpty(flow.NextFlowId) && _allDefinedFlows.ContainsKey(flow.NextFlowId))
                                {
                                    var pendingContextInfo = new PendingFlowContext(flow);
                                    _pendingFlows.AddOrUpdate(flow.NextFlowId, pendingContextInfo, (k, v) => { return pendingContextInfo; });
                                    pendingFlows.Add(flow.NextFlowId);
                                }
                                flow.Dispose();
                                // Passing true reports the window as idle again, matching
                                // OnTaskStatusChanged, which passes true for the Ready status.
                                _decoratedWindowManager.UpdateFlowStatus(hwnd, flowId, true);
                            }
                        }
                    }
                }
            }
            

            foreach (var flowId in pendingFlows)
            {
                CALDADORFlowDef currentPendingFlowDef;
                if (_allDefinedFlows.TryGetValue(flowId, out currentPendingFlowDef))
                {
                    //check if pending flow allow manually run and start 
                    if (currentPendingFlowDef.ManuallyRun)
                    {
                        // Follow-ups marked to run manually are only offered to the user and never
                        // started here.
                        _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(currentPendingFlowDef));

                    }
                    else
                    {
                        List<int> assignedHwnd;
                        if (_flowHwndMapping.TryGetValue(flowId, out assignedHwnd))
                        {
                            // A follow-up starts by itself only when exactly one window is mapped
                            // to it. With zero or several windows the user is prompted instead.
                            if (assignedHwnd.Count == 1)
                            {
                                var hwnd = assignedHwnd[0];
                                bool createFlowSuccess = false;

                                WindowManageUtil.ForceForegroundWindow(new IntPtr(hwnd));
                                // The window is forced to the foreground before the flow starts.
                                // CreateFlow returns false when that window already has a running
                                // flow, when the service is expired or closing to new flows, and
                                // then the user is prompted.
                                createFlowSuccess = CreateFlow(currentPendingFlowDef, hwnd);

                                if (!createFlowSuccess)
                                {
                                    _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(currentPendingFlowDef));
                                    //Show click to 'Proceed to next flow' notification if both click image and ok button will have same behaviour so did not pass createFlow failure as a parameter
                                }
                            }
                            else
                            {
                                _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(currentPendingFlowDef));
                            }
                        }
                        else
                        {
                            _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(currentPendingFlowDef));
                        }
                    }
                }
            }

            if (_taskFlowPool != null)
            {
                // Trims the task pool on every tick.
                _taskFlowPool.ClearInactiveTasks();
            }

            // This is a debounce. With a watcher event at time T, a tick at T+0.4s sees fewer than
            // one second elapsed and waits, while a tick at T+1.2s raises the event. Because ticks
            // are one second apart, the event arrives between one and two seconds after the last
            // change.
            if (_lastChangedTick >= 0 && _lastChangedTick <= DateTime.UtcNow.AddSeconds(-IDLE_INTERVAL_IN_SECOND).Ticks)
            {
                if (ProfileChanged != null)
                {
                    // The reset happens only when someone subscribes, so a change recorded with no
                    // subscriber stays pending until one is attached.
                    _lastChangedTick = -1;
                    log.Debug("profile changed");
                    ProfileChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Returns false when the service is expired, closing to new flows, or the window already
        /// runs a flow. A handle of -1 means no window and allows several flows at once. True means
        /// the flow was registered and Execute was called, not that the flow succeeded. Tokens and
        /// import files are copied into the new context before it runs.
        /// </summary>
        public bool CreateFlow(CALDADORFlowDef flowDef, int hWnd, List<CALDADORTokenValue> tokens = null, List<string> importSourceFiles = null)
        {
            if (_productExpired) return false;

            lock (_runningFlows)
            {
                if (_readyForDispose) return false;
                if (hWnd != -1 && _runningFlows.ContainsKey(hWnd)) return false;

                log.InfoFormat("start flow: {0}", hWnd);

                // Passing false marks the window as busy before the flow starts. The timer passes
                // true once the flow completes.
                _decoratedWindowManager.UpdateFlowStatus(hWnd, flowDef.Id, false);

                var f = new Flow();
                var flowContext = new FlowContext(flowDef, _mainDispatcher);
                PendingFlowContext pendingFlow;
                if (tokens != null && tokens.Count > 0)
                {
                    foreach (CALDADORTokenValue token in tokens)
                    {
                        flowContext.AddOrUpdateToken(token.Name, token);
                    }
                }
                if (importSourceFiles != null && importSourceFiles.Count > 0)
                {
                    flowContext.ImportSourceFiles = new List<string>(importSourceFiles);
                }
                // Any pending follow-up for this flow is consumed here, whether the start came
                // from the timer, a hotkey or an overlay button. The handler is told the entry is
                // gone, and the pending context's state is carried into the new context before it
                // is disposed.
                if (_pendingFlows.TryRemove(flowDef.Id, out pendingFlow))
                {
                    _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(flowDef, true));
                    using (pendingFlow)
                    {
                        // UpdateFlowContext returns the context to use, which replaces the one
                        // built above.
                        flowContext = pendingFlow.UpdateFlowContext(flowContext);
                    }
                }

                // Window-bound properties are set only for real handles. Flows started with -1
                // keep their context defaults.
                if (!(hWnd == -1))
                {
                    flowContext.SourceWindow = hWnd;
                    flowContext.WorkingWindow = hWnd;
                    flowContext.ContextWindow = new IntPtr(hWnd);
                    flowContext.PreferWeb = flowDef.PreferWeb;
                }
                flowContext.LoadingMaskProvider = _decoratedWindowManager;
                flowContext.WindowStateProvider = StartingWindowStateProviderFactory.GetInstance().GetWindowStateProvider();
                flowContext.NotificationProvider = this;
                flowContext.RequireUserInputHandler = _requireUserInputHandler;

                // An entry for -1 may already exist. In that case the flow is appended to the list
                // instead of being refused.
                if (!_runningFlows.ContainsKey(hWnd))
                {
                    _runningFlows[hWnd] = new List<FlowContext>();
                }
                _runningFlows[hWnd].Add(flowContext);
                // The flow is registered before Execute is called, so the timer and TerminateFlow
                // can already see it while it runs.
                f.Execute(flowContext);
                return true;
            }
        }

        /// <summary>
        /// The order matters. Timer, watchers, hotkeys, background tasks and pending follow-ups are
        /// stopped first, so no tick or trigger runs against half-built tables. The tables are then
        /// rebuilt under the _options lock, and overlays, watchers and the timer are restarted
        /// last. Running flows keep their own contexts and are left alone.
        /// </summary>
        public void ReloadProfile()
        {
            log.Info("reload profile");

            log.Info("stop timer");
            lock (_dispatcherTimer)
            {
                _dispatcherTimer.Stop();
            }

            if (_allUsersProfileWatcher != null)
            {
                log.Info("disable all users profile watcher");
                _allUsersProfileWatcher.Disable();
            }

            if (_personalProfileWatcher != null)
            {
                log.Info("disable personal profile watcher");
                _personalProfileWatcher.Disable();
            }

            if (_customProfileWatchers != null)
            {
                // Custom watchers are disposed, not only disabled, because SetCustomProfileWatcher
                // builds a new list from the reloaded options.
                log.Info("dispose all custom profile watchers");
                foreach (var watcher in _customProfileWatchers)
                {
                    watcher.Disable();
                    watcher.Dispose();
                }
                _customProfileWatchers.Clear();
                _customProfileWatchers = null;
            }

            if (!_options.DisableHook) _hotkeysListener.Stop();

            log.Info("clear all background tasks");
            _taskFlowPool.Clear();

            log.Info("clear all pended flows");
            // Each pending follow-up is withdrawn through the handler before it is disposed, so no
            // prompt is left pointing at a flow that may no longer exist.
            foreach (string pendingFlowId in _pendingFlows.Keys)
            {
                CALDADORFlowDef pendingFlow;
                if (_allDefinedFlows.TryGetValue(pendingFlowId, out pendingFlow))
                {
                    _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(pendingFlow, true));

                }
                _pendingFlows[pendingFlowId].Dispose();
            }
            _pendingFlows.Clear();

            log.Info("loading profile");
            lock (_options)
            {
                _options.LoadProfile();
                _options.SortProfiles();

                log.InfoFormat("there are {0} profiles found", _options.Profiles.Count);

                // Definitions, window mappings and hotkeys are all rebuilt from scratch. Overlay
                // windows refill _flowHwndMapping the next time they compute their content.
                _allDefinedFlows.Clear();

                log.Info("stop keyboard hooking");

                _flowHwndMapping.Clear();
                _allHotkeys.Clear();

                foreach (CALDADORProfile profile in _options.Profiles)
                {
                    if (profile.Disabled == true) continue;

                    foreach (CALDADORAppDef appDef in profile.ApplicationDefs)
                    {
                        if (appDef.Valid != CALDADORAppStatus.Valid) continue;

                        foreach (CALDADORFlowDef flow in appDef.Flows)
                        {
                            // A flow without an id gets a new GUID, written on the profile's own
                            // flow object so overlay items and the tables share the same id.
                            if (string.IsNullOrEmpty(flow.Id)) flow.Id = Guid.NewGuid().ToString();

                            // Saved drag positions from the override settings are applied to the
                            // app definition. The lookup runs per flow, so when several flows of
                            // one app definition have overrides, the last one wins.
                            var overrideSetting = _options.OverrideSettings.GetById(flow.Id);
                            if (overrideSetting != null)
                            {
                                appDef.WindowOffset = overrideSetting.WindowOffset;
                                appDef.IsChanged = overrideSetting.IsChanged;
                            }

                            // TryAdd fails only on a duplicate id. The later duplicate gets a
                            // fresh GUID on its profile flow and the add is retried, so the first
                            // occurrence in sorted profile order keeps its id.
                            while (!_allDefinedFlows.TryAdd(flow.Id, flow.Clone()))
                            {
                                //if cache is failed to add, regenerate flowid and retry
                                flow.Id = Guid.NewGuid().ToString();

                            }

                            // Every defined flow starts with an empty window list, which
                            // GetContent fills in as windows are matched.
                            _flowHwndMapping.TryAdd(flow.Id, new List<int>());

                            if (flow.Hotkey != null && flow.Hotkey.Valid)
                            {

                                // Flows sharing a key combination collect under one entry.
                                // OnHotkeyDown then chooses among them.
                                if (!_allHotkeys.ContainsKey(flow.Hotkey)) _allHotkeys[flow.Hotkey] = new List<string>();
                                _allHotkeys[flow.Hotkey].Add(flow.Id);
                            }
                        }
                    }
                }


                if (!_options.DisableHook)
                {
                    log.Info("start keyboard hooking");
                    foreach (var hotkey in _allHotkeys)
                    {
                        // One listener hotkey is registered per distinct combination. OnHotkeyDown
                        // expects the tag it receives to be this list of flow ids.
                        KeyGesture kg = new KeyGesture(hotkey.Key.Key, hotkey.Key.Modifiers);
                        Hotkey t = new Hotkey(kg, hotkey.Value);
                        t.HotkeyDown += OnHotkeyDown;
                        _hotkeysListener.Add(t);
                    }

                    _hotkeysListener.Start();
                }
            }

            log.Info("refresh overlay content");
            // Overlays ask their directors for content again, which also refreshes the window
            // mappings cleared above.
            _decoratedWindowManager.SendReloadMessage();

            if (_allUsersProfileWatcher != null)
            {
                log.Info("enable all users profile watcher");
                _allUsersProfileWatcher.Enable();
            }

            if (_personalProfileWatcher != null)
            {
                log.Info("enable personal profile watcher");
                _personalProfileWatcher.Enable();
            }

            // The custom watchers are rebuilt from the reloaded option list and then enabled.
            SetCustomProfileWatcher();
            StartAllCustomProfileWatcher();

            log.Info("start timer");
            // Changes recorded before or during the reload are already covered by it, so the
            // pending marker is discarded before the timer restarts.
            _lastChangedTick = -1;
            lock (_dispatcherTimer)
            {
                _dispatcherTimer.Start();
            }

            log.Info("profile reloaded");
        }

        /// <summary>
        /// This method and the similar ones below check for null, so they can be called when the
        /// matching directory was never configured.
        /// </summary>
        public void StopPersonalProfileWatcher()
        {
            if (_personalProfileWatcher != null) _personalProfileWatcher.Disable();
        }

        public void StartPersonalProfileWatcher()
        {
            if (_personalProfileWatcher != null) _personalProfileWatcher.Enable();
        }

        public void StopAllUsersProfileWatcher()
        {
            if (_allUsersProfileWatcher != null) _allUsersProfileWatcher.Disable();
        }

        public void StartAllUsersProfileWatcher()
        {
            if (_allUsersProfileWatcher != null) _allUsersProfileWatcher.Enable();
        }

        public void StopAllCustomProfileWatcher()
        {
            if (_customProfileWatchers != null)
            {
                foreach (var watcher in _customProfileWatchers)
                {
                    watcher.Disable();
                }
            }
        }

        public void StartAllCustomProfileWatcher()
        {
            if (_customProfileWatchers != null)
            {
                foreach (var watcher in _customProfileWatchers)
                {
                    watcher.Enable();
                }
            }
        }


        /// <summary>
        /// Takes effect on the next hotkey press. Hotkeys are not re-registered.
        /// </summary>
        public void ToggleHotkeyMode(bool focusOnly)
        {
            _hotkeyOnFocusWindowOnly = focusOnly;
        }

        /// <summary>
        /// The reload message makes overlays re-query GetContent, which returns no buttons while
        /// display is false.
        /// </summary>
        public void ToggleLFOverlayButtonMode(bool display)
        {
            _overlayControlEnabled = display;
            if (_decoratedWindowManager != null) _decoratedWindowManager.SendReloadMessage();
        }

        /// <summary>
        /// Counts window entries, not flows, so any number of windowless flows under -1 count as
        /// one. A result of zero also sets _readyForDispose, so calling this while idle closes the
        /// service to new flows.
        /// </summary>
        public int GetRunningFlowCount()
        {
            int count = 0;
            lock (_runningFlows)
            {
                count = _runningFlows.Count;
            }
            if (count == 0)
            {
                _readyForDispose = true;
            }
            return count;
        }

        public int GetPendingFlowCount()
        {
            int count = 0;
            lock (_pendingFlows)
            {
                count = _pendingFlows.Count;
            }
            return count;
        }

        /// <summary>
        /// The definitions of the follow-up flows that wait to be continued.
        /// </summary>
        public List<CALDADORFlowDef> GetPendingFlows()
        {
            // Follow-ups whose definition is no longer in _allDefinedFlows are left out of the
            // result.
            var flows = new List<CALDADORFlowDef>();
            foreach (string flowId in _pendingFlows.Keys)
            {
                CALDADORFlowDef flow;
                if (_allDefinedFlows.TryGetValue(flowId, out flow))
                    flows.Add(flow);
            }
            return flows;
        }

        /// <summary>
        /// Puts the overlay buttons of a profile back where the profile places them: the user's
        /// dragged positions (the profile override) are dropped and the profiles reloaded.
        /// </summary>
        public void ResetButtonPositions(CALDADORProfile profile)
        {
            lock (_options)
            {
                foreach (CALDADORAppDef appDef in profile.ApplicationDefs)
                {
                    // Override settings are keyed by the id of each app definition's first flow,
                    // as in SaveSettings and OnPositionChanged. App definitions without flows are
                    // skipped.
                    if (appDef.Flows.Count > 0) _options.OverrideSettings.RemoveById(appDef.Flows[0].Id);
                }
            }
            ReloadProfile();
        }

        private void WindowManager_WindowActivated(object sender, WindowActivatedEventArgs e)
        {
            _activatedHWnd = e.ActivatedHWnd;
        }

        /// <summary>
        /// Walks the hotkey's flow ids in profile order. The first id with any mapped window
        /// becomes the default, and a later id whose windows include the active window replaces it
        /// and ends the search. For example, with ids [A, B], A mapped to window 10, B mapped to
        /// window 20 and window 20 active, B runs in window 20. If window 30 is active and
        /// focus-only mode is off, A runs in window 10.
        /// </summary>
        private void OnHotkeyDown(object sender, HotkeyArgs e)
        {
            List<string> keys = (List<string>)e.Tag;
            int hitHwnd = 0;
            int defIndex = -1;
            bool isContextMenu = false;
            List<int> windows = new List<int>();
            for (int i = 0; i < keys.Count; i++)
            {
                List<int> hwnds;
                if (_flowHwndMapping.TryGetValue(keys[i], out hwnds))
                {
                    if (hwnds != null && hwnds.Count > 0)
                    {
                        if (defIndex == -1) defIndex = i;
                        windows.AddRange(hwnds);

                        if (hwnds.Contains(_activatedHWnd))
                        {
                            defIndex = i;
                            break;
                        }
                    }
                }
            }
            // The windows list collects the windows of every id visited, so an active window
            // mapped to the chosen flow is always found here.
            if (windows.Contains(_activatedHWnd))
            {
                hitHwnd = _activatedHWnd;
                isContextMenu = true;
            }
            else
            {
                if (!_hotkeyOnFocusWindowOnly)
                {
                    // Without a break, windows[0] is the first window of the default id, so the
                    // chosen window and flow belong together.
                    if (windows.Count > 0) hitHwnd = windows[0];
                }
            }

            if (hitHwnd != 0 && defIndex != -1)
            {
                var key = keys[defIndex];
                CALDADORFlowDef val;
                if (_allDefinedFlows.TryGetValue(key, out val))
                {
                    if (CreateFlow(val, hitHwnd))
                    {
                        // The notification is raised only for flows started away from the active
                        // window, or when overlay buttons are hidden.
                        if (!isContextMenu || !_overlayControlEnabled)
                        {
                            if (ActionTriggered != null)
                            {
                                string action = val.Name;
                                ActionTriggered(this, new TriggerActionEventArgs(action));
                            }
                        }
                    }
                }
                // This message is logged even when CreateFlow refused the start.
                log.InfoFormat("flow {0} is triggered by hotkey", keys[defIndex]);
            }
            else log.Info("flow is not found for the specified hot key");
        }

        /// <summary>
        /// Two hotkeys are equal when both their key and their modifiers match, and two nulls count
        /// as equal. The hash adds the two parts' hashes, which agrees with that equality. A single
        /// shared instance is exposed through Comparer.
        /// </summary>
        private class CALDADORHotkeyComparer : IEqualityComparer<CALDADORHotkey>
        {
            private CALDADORHotkeyComparer() { }

            public bool Equals(CALDADORHotkey x, CALDADORHotkey y)
            {
                if (x == null && y == null) return true;
                else if (x == null || y == null) return false;
                else return x.Key == y.Key && x.Modifiers == y.Modifiers;
            }

            public int GetHashCode(CALDADORHotkey obj)
            {
                return obj.Key.GetHashCode() + obj.Modifiers.GetHashCode();
            }

            public static readonly CALDADORHotkeyComparer Comparer = new CALDADORHotkeyComparer();
        }

        /// <summary>
        /// Must run on a thread whose dispatcher pumps messages. That dispatcher is captured for
        /// flows and controls, and the DispatcherTimer created here ticks on it.
        /// </summary>
        private void InitializeMonitorService(MonitorServiceOptions options)
        {
            log.Info("initialize the monitor service");

            _hotkeyOnFocusWindowOnly = Settings.Default.HotkeyWhenFocus;
            _overlayControlEnabled = Settings.Default.ShowLFOverlayIcon;

            log.Info("starting thread to manage overlay button");
            Control.MainThreadDispatcher = Dispatcher.CurrentDispatcher;
            _dispatchers = new ConcurrentDictionary<StartingWindow, OverlayControlDirectoryImpl>();

            // These global providers are set up before any flow can run. Dispose shuts down the
            // automation provider.
            GlobalResource.InitializeJavaScript();
            UIAutomationClientSideProviders.InitializeProvider();


            _runningFlows = new Dictionary<int, List<FlowContext>>();
            _backgroundTasks = new Dictionary<int, FlowContext>();
            _mainDispatcher = Dispatcher.CurrentDispatcher;
            _allDefinedFlows = new ConcurrentDictionary<string, CALDADORFlowDef>();
            _flowHwndMapping = new ConcurrentDictionary<string, List<int>>();
            _allHotkeys = new Dictionary<CALDADORHotkey, List<string>>(CALDADORHotkeyComparer.Comparer);
            _pendingFlows = new ConcurrentDictionary<string, PendingFlowContext>();

            log.Info("loading profile");

            _options = options;
            _options.SortProfiles();
            // Builds the same tables as ReloadProfile, except that no override settings are
            // applied here.
            foreach (CALDADORProfile profile in _options.Profiles)
            {
                if (profile.Disabled == true) continue;

                foreach (CALDADORAppDef appDef in profile.ApplicationDefs)
                {
                    if (appDef.Valid != CALDADORAppStatus.Valid) continue;

                    foreach (CALDADORFlowDef flow in appDef.Flows)
                    {
                        if (string.IsNullOrEmpty(flow.Id)) flow.Id = Guid.NewGuid().ToString();
                        while (!_allDefinedFlows.TryAdd(flow.Id, flow.Clone()))
                        {
                            //if cache is failed to add, regenerate flowid and retry
                            flow.Id = Guid.NewGuid().ToString();
                        }
                        _flowHwndMapping.TryAdd(flow.Id, new List<int>());

                        if (flow.Hotkey != null && flow.Hotkey.Valid)
                        {
                            if (!_allHotkeys.ContainsKey(flow.Hotkey)) _allHotkeys[flow.Hotkey] = new List<string>();
                            _allHotkeys[flow.Hotkey].Add(flow.Id);
                        }
                    }
                }
            }

            // The listener is created even when hooks are disabled, so Dispose can release it in
            // every case.
            _hotkeysListener = new GlobalHotkeysHookListener();

            if (!_options.DisableHook)
            {
                log.Info("start keyboard hooking");
                foreach (var hotkey in _allHotkeys)
                {
                    KeyGesture kg = new KeyGesture(hotkey.Key.Key, hotkey.Key.Modifiers);
                    Hotkey t = new Hotkey(kg, hotkey.Value);
                    t.HotkeyDown += OnHotkeyDown;
                    _hotkeysListener.Add(t);

                }

                _hotkeysListener.Start();
            }

            log.Info("start windows hooking");
            // The window manager is handed this service, through which it reaches the overlay
            // directors and other interface members. The state provider factory is set up here,
            // before any CreateFlow call asks it for an instance.
            _decoratedWindowManager = new StartingWindowManager(this, this);
            _decoratedWindowManager.WindowActivated += WindowManager_WindowActivated;
            StartingWindowStateProviderFactory.Initial(_decoratedWindowManager);
            // The pool receives the service so that task status changes come back through
            // OnTaskStatusChanged.
            _taskFlowPool = new TaskFlowPool(this, _decoratedWindowManager, _requireUserInputHandler);


            log.Info("start timer");
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += OnDispatcherTimerTick;
            // The one-second interval together with IDLE_INTERVAL_IN_SECOND decides how soon a
            // settled profile change is reported.
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
            _dispatcherTimer.Start();

            // Dynamically add profile to a running Flow Runner service
            log.Info("start profile watcher");
            if (!string.IsNullOrEmpty(_options.AllUsersProfileDirectory))
            {
                // The same value is used as the default interval for custom watchers whose
                // IntervalTime is zero.
                _allUsersProfileWatcher = new ProfileWatcher(_options.AllUsersProfileDirectory, 60000);
                _allUsersProfileWatcher.ProfileChanged += OnProfileChanged;
                log.Info("all user profile watcher created.");
            }

            if (!string.IsNullOrEmpty(_options.PersonalProfileDirectory))
            {
                _personalProfileWatcher = new ProfileWatcher(_options.PersonalProfileDirectory, 60000);
                _personalProfileWatcher.ProfileChanged += OnProfileChanged;
                log.Info("personal profile watcher created.");
            }

            SetCustomProfileWatcher();
            log.Info("service started");
        }


        /// <summary>
        /// Builds a new watcher list only when custom directories are configured. Paths that are
        /// empty or do not exist are logged and skipped, and an IntervalTime of zero falls back to
        /// the default. The new watchers are not enabled here.
        /// </summary>
        private void SetCustomProfileWatcher()
        {
            //custom profile watcher
            if (_options.CustomProfileDirectories.Count > 0)
            {
                _customProfileWatchers = new List<ProfileWatcher>();
                foreach (CustomProfileLocation location in _options.CustomProfileDirectories)
                {
                    if (!string.IsNullOrEmpty(location.Path) && Directory.Exists(location.Path))
                    {
                        ProfileWatcher customProfileWatcher;
                        if (location.IntervalTime == 0)
                        {
                            customProfileWatcher = new ProfileWatcher(location.Path, 60000);
                        }
                        else
                        {
                            customProfileWatcher = new ProfileWatcher(location.Path, location.IntervalTime);
                        }

                        customProfileWatcher.ProfileChanged += OnProfileChanged;
                        _customProfileWatchers.Add(customProfileWatcher);
                        log.Info($"custom profile path '{location.Path}' watcher created.");
                    }
                    else
                    {
                        log.Info($"custom profile path '{location.Path}' is invalid path. Won't create watcher.");
                    }
                }
            }
        }

        /// <summary>
        /// Only stamps the time of the change. The actual reload happens after the timer raises
        /// ProfileChanged and a subscriber calls ReloadProfile.
        /// </summary>
        private void OnProfileChanged(object sender, EventArgs e)
        {
            _lastChangedTick = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Pending follow-ups and watchers are released first, so no new change events or
        /// follow-ups arrive. The timer is stopped under its lock before the window manager and
        /// hotkey hook go. Drag positions are saved before the overlay directors are disposed,
        /// which shuts down their UI threads. Flows still in _runningFlows are not touched.
        /// </summary>
        public void Dispose()
        {
            UIAutomationClientSideProviders.ShutdownProvider();
            //dispose pending flows
            if (_pendingFlows.Count > 0)
            {
                foreach (var flow in _pendingFlows.Values)
                {
                    flow.Dispose();
                }
                _pendingFlows.Clear();
            }

            if (_allUsersProfileWatcher != null)
            {
                _allUsersProfileWatcher.Dispose();
                _allUsersProfileWatcher = null;
            }

            if (_personalProfileWatcher != null)
            {
                _personalProfileWatcher.Dispose();
                _personalProfileWatcher = null;
            }

            if (_customProfileWatchers != null)
            {
                foreach (var watcher in _customProfileWatchers)
                {
                    watcher.Dispose();
                }
                _customProfileWatchers.Clear();
                _customProfileWatchers = null;
            }

            if (_taskFlowPool != null)
            {
                _taskFlowPool.Clear();
                _taskFlowPool = null;
            }

            if (_dispatcherTimer != null)
            {
                // The timer is set to null inside its own lock so that a concurrent ReloadProfile
                // holding the lock finishes with a valid object.
                lock (_dispatcherTimer)
                {
                    _dispatcherTimer.Stop();
                    _dispatcherTimer = null;
                }
            }

            if (_decoratedWindowManager != null)
            {
                _decoratedWindowManager.Dispose();
                _decoratedWindowManager = null;
            }

            if (_hotkeysListener != null)
            {
                _hotkeysListener.Dispose();
                _hotkeysListener = null;
            }

            SaveSettings();

            foreach (var d in _dispatchers.Values)
            {
                d.Dispose();
            }
        }

        /// <summary>
        /// Writes the user's override file, then personal profiles that changed. The file is first
        /// written with an empty override set. Each valid shared or custom app definition at index
        /// 0 that has a setting is then marked changed, added, and the file written again. Valid
        /// personal app definitions are cloned into a list in reverse order. If any of them
        /// changed, the whole list is written as a new profile to the path of the first list entry,
        /// which is the last personal definition; for personal A then B, the list is [B, A] and is
        /// written to B's path.
        /// </summary>
        private void SaveSettings()
        {
            lock (_options)
            {
                if (_options.Profiles == null) return;

                CALDADORProfileOverride o = new CALDADORProfileOverride();

                var userDataFolder = IOUtil.GetCurrentUserOverrideDataFolder();
                if (!Directory.Exists(userDataFolder))
                {
                    var dirInfo = Directory.CreateDirectory(userDataFolder);
                    // The override folder is created hidden.
                    dirInfo.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
                }

                var fileName = IOUtil.GetCurrentUserOverrideFile();
                CALDADORSerializer.Serialize(o, fileName);

                foreach (var profile in _options.Profiles)
                {
                    var appDefs = new List<CALDADORAppDef>();
                    var isChanged = false;
                    if (profile.ApplicationDefs.Count > 0)
                    {
                        for (var index = 0; index < profile.ApplicationDefs.Count; index++)
                        {
                            var appDef = profile.ApplicationDefs[index];

                            // The clone is taken before the validity check, but only clones of
                            // valid personal definitions are kept.
                            var clonedAppDef = appDef.Clone();
                            if (appDef.Valid != CALDADORAppStatus.Valid)
                                continue;
                            if (appDef.Scope == CALDADORAppScope.Personal)
                            {
                                isChanged |= appDef.IsChanged;
                                appDefs.Insert(0, clonedAppDef);
                            }
                            else if (appDef.Scope == CALDADORAppScope.AllUsers || appDef.Scope == CALDADORAppScope.Custom)
                            {
                                if (index == 0)
                                {
                                    CALDADORProfileOverrideSettingDef setting = _options.OverrideSettings.GetById(appDef.Flows[0].Id);
                                    if (setting != null)
                                    {
                                        setting.IsChanged = true;
                                        o.AddOrUpdate(setting);
                                        CALDADORSerializer.Serialize(o, fileName);
                                    }
                                }
                            }
                        }

                        if (isChanged)
                        {
                            CALDADORProfile p = new CALDADORProfile();
                            p.SchemaVersion = "2.0";
                            p.ApplicationDefs = appDefs;
                            CALDADORSerializer.Serialize(p, appDefs[0].Path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the options' live list without taking the _options lock.
        /// </summary>
        public List<CALDADORProfile> Profiles
        {
            get
            {
                return _options.Profiles;
            }
        }

        /// <summary>
        /// Replaces one command profile in the definition table. The old profile's flow ids are
        /// removed, the options load the file, and flows of the valid app definitions that come
        /// back are added. TryAdd keeps an existing entry on an id clash. Hotkeys and window
        /// mappings are not updated here.
        /// </summary>
        public CALDADORProfile UpdateCmdProfiles(string filePath, CALDADORProfile existingProfile)
        {
            lock (_options)
            {
                if (existingProfile != null)
                {
                    //Remove the existing profile from _allDefinedFlows
                    foreach (var appDef in existingProfile.ApplicationDefs)
                    {
                        foreach (var regFlow in appDef.Flows)
                        {
                            CALDADORFlowDef removedFlow;
                            _allDefinedFlows.TryRemove(regFlow.Id, out removedFlow);
                        }
                    }
                }

                var updatedProfile = _options.AddOrUpdateCmdFlow(filePath, existingProfile);

                //Update _allDefinedFlows with the refreshed profile
                // Only valid app defs, as at the start: a file that can't be loaded gives an invalid one whose flow has no id.
                foreach (var appDef in updatedProfile.ApplicationDefs)
                {
                    if (appDef.Valid != CALDADORAppStatus.Valid) continue;

                    foreach (var regFlow in appDef.Flows)
                    {
                        _allDefinedFlows.TryAdd(regFlow.Id, regFlow);
                    }
                }

                return updatedProfile;
            }
        }
        /// <summary>
        /// Flows reach this method through NotificationProvider. The message is forwarded only when
        /// someone subscribes.
        /// </summary>
        public void ShowBalloonNotification(string notification)
        {
            if (ActionNotified != null)
            {
                ActionNotified(this, new NotificationEventArgs(notification));
            }
        }

        #region ITaskOperatorFactory implementation
        /// <summary>
        /// The pool keys operators by the flow id followed directly by the window id. An unknown
        /// flow id throws InvalidOperationException.
        /// </summary>
        public ITaskOperator CreateTaskOperator(string flowId, int hWnd, string windowId)
        {
            CALDADORFlowDef flow;
            if (_allDefinedFlows.TryGetValue(flowId, out flow))
                return _taskFlowPool.CreateTaskOperator(flow, hWnd, flowId + windowId);
            else throw new InvalidOperationException();
        }
        #endregion
        #region ITaskWorkStatusTracker implementation
        /// <summary>
        /// ReadyStop removes the task from the pool. Any other status updates the window's busy
        /// state, where Ready means idle and everything else means working. The null checks cover
        /// calls that arrive after Dispose has released these objects.
        /// </summary>
        public void OnTaskStatusChanged(TaskFlowContext context, TaskWorkStatus status)
        {
            if (status == TaskWorkStatus.ReadyStop)
            {
                if (_taskFlowPool != null)
                {
                    _taskFlowPool.Remove(context);
                }
            }
            else
            {
                if (_decoratedWindowManager != null)
                {
                    var working = status != TaskWorkStatus.Ready;
                    _decoratedWindowManager.UpdateFlowStatus(context.GetStartWorkingWindow(), context.GetFlowContext().FlowId, !working);
                }
            }
        }
        #endregion
        #region IFlowStatusProvider implementation

        /// <summary>
        /// Returns true only when a pending entry was removed. The handler is told about the
        /// withdrawal only when the flow is still defined, but the entry is disposed either way.
        /// </summary>
        public bool TerminatePendingFlow(string flowId)
        {
            bool result = false;
            PendingFlowContext pendingFlowContext;
            if (_pendingFlows.TryRemove(flowId, out pendingFlowContext))
            {
                CALDADORFlowDef terminatedFlowDef;
                if (_allDefinedFlows.TryGetValue(flowId, out terminatedFlowDef))
                {
                    _requireUserInputHandler.OnRequireUserInput(new RequireUserContinueFlowEventsArgs(terminatedFlowDef, true));
                }
                pendingFlowContext.Dispose();
                result = true;
            }
            return result;
        }


        #endregion

        #region IOverlayControlDirectorFactory implementation
        public IOverlayControlDirector GetOverlayControlDirector(StartingWindow window)
        {
            // Under contention GetOrAdd may build a director that is then discarded. That is
            // harmless because a director starts no thread until InitializeUIThread runs.
            return _dispatchers.GetOrAdd(window, t => new OverlayControlDirectoryImpl(this));
        }


        public bool OverlayControlEnabled()
        {
            return _overlayControlEnabled;
        }

        public void RemoveOverlayControlDirector(StartingWindow window)
        {
            OverlayControlDirectoryImpl dispatcher;
            // Disposing the removed director shuts down its UI thread.
            if (_dispatchers.TryRemove(window, out dispatcher))
            {
                dispatcher.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Serves one watched window. It computes the window's overlay and continue buttons from
        /// the shared profiles, keeps _flowHwndMapping current for that window, and forwards UI
        /// calls to its own dispatcher thread. The thread is started only when there is content to
        /// show, and most UI calls do nothing until it exists.
        /// </summary>
        public class OverlayControlDirectoryImpl : IOverlayControlDirector, IDisposable
        {

            private MonitorService _service;
            private ManualResetEvent _uiThreadStarted;
            private Dispatcher _uiDispatcher;

            public OverlayControlDirectoryImpl(MonitorService service)
            {
                _service = service;
            }

            /// <summary>
            /// Returns at once if the thread exists. Otherwise it starts an STA thread, which WPF
            /// requires, and blocks until that thread has published its dispatcher. The thread is a
            /// foreground thread, so it keeps the process alive until its dispatcher is shut down.
            /// </summary>
            private void InitializeUIThread()
            {
                if (_uiDispatcher != null) return;

                
                _uiThreadStarted = new ManualResetEvent(false);
                Thread t = new Thread(StartOverlayButtonThread);
                t.SetApartmentState(ApartmentState.STA);
                t.IsBackground = false;
                t.Priority = ThreadPriority.AboveNormal;
                t.Start();
                _uiThreadStarted.WaitOne();
            }

            private void StopUIThread()
            {
                if (_uiDispatcher != null)
                {
                    _uiDispatcher.InvokeShutdown();
                    _uiDispatcher = null;
                }

                if (_uiThreadStarted != null)
                {
                    _uiThreadStarted.Dispose();
                    _uiThreadStarted = null;
                }
            }
            private void StartOverlayButtonThread()
            {
                // The dispatcher is assigned before the event is signaled, so the waiting caller
                // sees a non-null _uiDispatcher.
                _uiDispatcher = Dispatcher.CurrentDispatcher;
                _uiDispatcher.Thread.CurrentCulture = _mainDispatcher.Thread.CurrentCulture;
                _uiDispatcher.Thread.CurrentUICulture = _mainDispatcher.Thread.CurrentCulture;
                _uiThreadStarted.Set();
                
                // Pumps messages until InvokeShutdown is called from Dispose.
                Dispatcher.Run();
            }

            /// <summary>
            /// Construction is retried for as long as it throws ArgumentOutOfRangeException. Any
            /// other exception propagates. The lock on this director makes concurrent calls build
            /// one control at a time.
            /// </summary>
            public OverlayControl CreateOverlayControl(int handle)
            {
                OverlayControl result;
                lock (this)
                {
                    while (true)
                    {
                        try
                        {
                            result = new OverlayControl(handle);
                            break;
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Works on the caller's thread under the _options lock. For each valid app definition
            /// in an enabled profile, it adds the window to every flow's mapping when the
            /// definition matches and removes it otherwise. Only the first app definition of a
            /// profile with ShowOverlayIcon set produces buttons, one per flow. The mapping is
            /// refreshed even when overlays are hidden, because hotkeys depend on it.
            /// </summary>
            public ICollection<OverlayControlContent> GetContent(StartingWindowInfo w)
            {
                log.DebugFormat("getting {0}'s menu of {1}", w.ProcessName, w.WindowHandle);
                var results = new List<OverlayControlContent>();

                lock (_service._options)
                {
                    var criteria = new StartingWindowCriteria(w);

                    foreach (CALDADORProfile profile in _service._options.Profiles.Where(pp => pp.Disabled != true))
                    {
                        for (int i = 0; i < profile.ApplicationDefs.Count; i++)
                        {
                            CALDADORAppDef appDef = profile.ApplicationDefs[i];

                            if (appDef.Valid != CALDADORAppStatus.Valid)
                                continue;

                            if (criteria.Match(appDef))
                            {
                                foreach (CALDADORFlowDef flow in appDef.Flows)
                                {
                                    if (i == 0 && appDef.ShowOverlayIcon)
                                    {
                                        var item = new OverlayControlItem(flow.Id, flow.Name, flow.AutomaticallyBackgroundRun, flow.Hotkey, flow.ShowIframe);
                                        item.CustomIcon = appDef.CustomIcon;
                                        item.EnableDrag = appDef.EnableButtonDrag;

                                        if (!string.IsNullOrEmpty(appDef.WindowOffset))
                                        {
                                            try
                                            {
                                                // Rect.Parse reads "x,y,width,height" with invariant
                                                // culture. For example, "-30,0,22,22" gives offset
                                                // -30,0 and size 22 by 22. Convert.ToInt32 rounds to
                                                // the nearest even number, so 10.5 becomes 10. A bad
                                                // string keeps the item's defaults.
                                                var offset = Rect.Parse(appDef.WindowOffset);
                                                item.XOffset = Convert.ToInt32(offset.X);
                                                item.YOffset = Convert.ToInt32(offset.Y);
                                                item.Width = Convert.ToInt32(offset.Width);
                                                item.Height = Convert.ToInt32(offset.Height);
                                            }
                                            catch (Exception)
                                            {
                                                log.Error("the window offset is invalid, default value is used");
                                            }
                                        }

                                        var result = new OverlayControlContent();
                                        result.Items.Add(item);
                                        results.Add(result);
                                    }
                                    // If the flow has no entry yet, an empty list is stored.
                                    // Otherwise a copy of the list is made and the handle added
                                    // once, never mutating the list other readers hold.
                                    _service._flowHwndMapping.AddOrUpdate(flow.Id, new List<int>(), (k, v) =>
                                    {
                                        var newValue = new List<int>(v);
                                        if (!newValue.Contains(w.WindowHandle))
                                        {
                                            log.DebugFormat("window {0} is assigned to flow {1}", w.WindowHandle, flow.Id);
                                            newValue.Add(w.WindowHandle);
                                        }
                                        return newValue;
                                    });
                                }
                            }
                            else
                            {
                                foreach (CALDADORFlowDef flow in appDef.Flows)
                                {
                                    _service._flowHwndMapping.AddOrUpdate(flow.Id, new List<int>(), (k, v) =>
                                    {
                                        var newValue = new List<int>(v);
                                        if (newValue.Contains(w.WindowHandle))
                                        {
                                            log.DebugFormat("window {0} is removed from flow {1}", w.WindowHandle, flow.Id);
                                            newValue.Remove(w.WindowHandle);
                                        }
                                        return newValue;
                                    });
                                }
                            }
                        }
                    }
                }
                ICollection<OverlayControlContent> merged;
                if (_service.OverlayControlEnabled())
                {
                    // Merged into fewer contents when overlays are enabled. When they are
                    // disabled, an empty collection hides every button.
                    merged = OverlayControlContent.MergeContent(results);
                }
                else merged = new List<OverlayControlContent>();
                return merged;
            }

            /// <summary>
            /// Produces a continue button for each flow of a matching valid app definition that has
            /// a pending follow-up, but only while the window is idle. Unlike GetContent, every app
            /// definition in a profile is considered, not just the first.
            /// </summary>
            public ICollection<ContinueControlContent> GetContinueContent(StartingWindowInfo w)
            {
                log.DebugFormat("getting {0}'s continue buttons of {1}", w.ProcessName, w.WindowHandle);

                List<ContinueControlContent> continueContent = new List<ContinueControlContent>();
                lock (_service._options)
                {
                    var criteria = new StartingWindowCriteria(w);

                    // Counts continue buttons placed in default slots across all profiles, so that
                    // several such buttons stack downwards instead of overlapping.
                    int continueControlYOffSetCount = 0;
                    foreach (CALDADORProfile profile in _service._options.Profiles.Where(pp => pp.Disabled != true))
                    {
                        for (int i = 0; i < profile.ApplicationDefs.Count; i++)
                        {
                            CALDADORAppDef appDef = profile.ApplicationDefs[i];

                            if (appDef.Valid != CALDADORAppStatus.Valid)
                                continue;

                            if (criteria.Match(appDef))
                            {
                                foreach (CALDADORFlowDef flow in appDef.Flows)
                                {
                                    if (_service._pendingFlows.ContainsKey(flow.Id) && w.IsIdle)
                                    {
                                        var item = new ContinueControlItem(flow.Id, flow.Name);
                                        item.EnableDrag = true;

                                        if (!string.IsNullOrEmpty(appDef.WindowOffset))
                                        {
                                            try
                                            {
                                                var offset = Rect.Parse(appDef.WindowOffset);
                                                item.XOffset = Convert.ToInt32(offset.X);
                                                item.YOffset = Convert.ToInt32(offset.Y);
                                                item.Width = Convert.ToInt32(offset.Width);
                                                item.Height = Convert.ToInt32(offset.Height);

                                                // An app definition whose offset already equals the
                                                // current default slot occupies that slot. For
                                                // example, if slot 1 is "-180,75,150,64", the
                                                // counter advances and the next default button gets
                                                // y 150.
                                                string tempContinueOffSet = string.Format("{0},{1},{2},{3}", DefaultContinueX, DefaultContinueY * (continueControlYOffSetCount + 1), DefaultContinueWidth, DefaultContinueHeight);
                                                if (string.Compare(appDef.WindowOffset, tempContinueOffSet, true) == 0)
                                                {
                                                    continueControlYOffSetCount++;
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                log.Error("the window offset is invalid, default value is used");
                                            }
                                        }
                                        else
                                        {
                                            // With no stored offset, the next default slot is
                                            // used. It is written back into both WindowOffset and
                                            // OriginalWinOffset of the app definition, so later
                                            // calls find it as a stored offset.
                                            item.XOffset = DefaultContinueX;
                                            item.YOffset = DefaultContinueY * (continueControlYOffSetCount + 1);
                                            item.Width = DefaultContinueWidth;
                                            item.Height = DefaultContinueHeight;
                                            appDef.WindowOffset = string.Format("{0},{1},{2},{3}", item.XOffset, item.YOffset, item.Width, item.Height);
                                            appDef.OriginalWinOffset = appDef.WindowOffset;
                                            continueControlYOffSetCount++;
                                        }

                                        var result = new ContinueControlContent();
                                        result.Items.Add(item);
                                        continueContent.Add(result);
                                    }
                                }
                            }
                        }
                    }
                }
                return continueContent;
            }

            /// <summary>
            /// Nothing happens when the window's info cannot be read. Content is computed on the
            /// caller's thread, and the UI thread is started only if there is something to show.
            /// When the thread already exists, empty results are still sent so that old buttons
            /// disappear. waitForComplete chooses between a blocking Invoke and a queued
            /// BeginInvoke.
            /// </summary>
            public void UpdateContentAndContinueContent(StartingWindow w, bool waitForComplete)
            {
                StartingWindowInfo info;
                if (!w.TryGetWindowInfo(out info))
                {
                    return;
                }
                var contents = GetContent(info);
                var continueContents = GetContinueContent(info);

                if (contents.Count > 0 || continueContents.Count > 0)
                {
                    InitializeUIThread();
                }

                if (waitForComplete)
                {
                    _uiDispatcher?.Invoke(
                        () =>
                        {
                            w.UpdateContent(info, contents);
                            w.UpdateContinueContent(info, continueContents);
                        }
                    );

                }
                else
                {
                    if (_uiDispatcher != null)
                    {
                        _uiDispatcher.BeginInvoke((Action)(() => { w.UpdateContent(info, contents); w.UpdateContinueContent(info, continueContents); }));
                    }
                }
                
            }

            /// <summary>
            /// Unlike UpdateContentAndContinueContent, this never starts the UI thread, so the
            /// update is dropped if the thread does not exist yet.
            /// </summary>
            public void UpdateContent(StartingWindow w)
            {
                StartingWindowInfo info;
                if (!w.TryGetWindowInfo(out info)) return;
                var contents = GetContent(info);

                if (_uiDispatcher != null)
                    _uiDispatcher.Invoke(() => w.UpdateContent(info, contents));
            }

            /// <summary>
            /// This also never starts the UI thread. Continue content is recomputed and applied
            /// synchronously only when the thread is running.
            /// </summary>
            public void UpdateContinueContent(StartingWindow w)
            {
                StartingWindowInfo info;
                if (!w.TryGetWindowInfo(out info)) return;
                var contents = GetContinueContent(info);

                if (_uiDispatcher != null)
                    _uiDispatcher.Invoke(() => w.UpdateContinueContent(info, contents));
            }

            public void UpdateFlowStatusInfo(StartingWindow w, string flowId)
            {
                if (_uiDispatcher != null)
                    _uiDispatcher.Invoke(() => w.UpdateUIFlowStatus(flowId));
            }

            /// <summary>
            /// Queued without waiting, and skipped when there is no UI thread.
            /// </summary>
            public void ApplyProperties(StartingWindow w)
            {
                _uiDispatcher?.BeginInvoke((Action)(() => { w.ApplyProperties(); w.ApplyContinueCtrlProperties(); }));
            }

            /// <summary>
            /// A null window is ignored. Otherwise the flow starts through CreateFlow on the
            /// window's handle.
            /// </summary>
            public void TriggerFlow(string id, StartingWindow window)
            {
                if (window == null) return;
                TriggerFlow(id, window.WindowHandle);
            }

            public void ShowExtendWindow(IframeWindowResource iframeRes, string url, string flowIdWithUrl)
            {
                _uiDispatcher?.BeginInvoke((Action)(() => { iframeRes.ShowExtendWindowOfFlow(flowIdWithUrl, url); }));
            }

            #region IFlowTerminator implementation
            /// <summary>
            /// When the window has a running flow, only its first flow is force-terminated, and
            /// only if its id is among ids and it is not already terminated. The method then
            /// reports true even when the ids did not match. Otherwise each id is tried as a
            /// pending follow-up.
            /// </summary>
            public bool TerminateFlow(StartingWindow window, ICollection<string> ids)
            {
                log.Debug("Start to terminate flow.");
                if (window == null) return false;

                int hwnd = window.WindowHandle;
                log.DebugFormat("The handle of source window is {0}.", hwnd);
                lock (_service._runningFlows)
                {
                    if (_service._runningFlows.ContainsKey(hwnd))
                    {
                        var flow = _service._runningFlows[hwnd][0];
                        log.DebugFormat("The handle of current working window is {0}.", flow.WorkingWindow);
                        if (ids.Contains(flow.FlowId) && !flow.IsForceTerminated)
                        {
                            flow.ForceTerminate();
                        }
                        log.Debug("End of terminate flow.");
                        return true;
                    }
                    bool returnResult = false;
                    foreach (string id in ids)
                    {
                        returnResult = _service.TerminatePendingFlow(id);
                    }

                    if (returnResult)
                    {
                        log.Debug("End of terminate flow.");
                        return returnResult;
                    }


                    log.Debug("Cannot find such flow in running flows or pending flows. End.");
                    return false;
                }
            }
            #endregion

            /// <summary>
            /// Returns false for an unknown id. Otherwise the result is CreateFlow's, which also
            /// refuses a window that is already busy.
            /// </summary>
            private bool TriggerFlow(string id, int hwnd)
            {
                CALDADORFlowDef flow;
                if (_service._allDefinedFlows.TryGetValue(id, out flow))
                    return _service.CreateFlow(flow, hwnd);
                return false;
            }

            /// <summary>
            /// The window is closed on its UI thread before this director is removed and disposed,
            /// so the Invoke still has a live dispatcher. In between, the handle is dropped from
            /// every flow's mapping so that hotkeys and follow-ups no longer target the closed
            /// window.
            /// </summary>
            public void Close(StartingWindow window)
            {
                _uiDispatcher?.Invoke(() => window.Close());

                foreach (var key in _service._flowHwndMapping.Keys)
                {

                    _service._flowHwndMapping.AddOrUpdate(key, new List<int>(), (k, v) =>
                    {
                        var newValue = new List<int>(v);
                        if (newValue.Contains(window.WindowHandle))
                        {
                            log.DebugFormat("window {0} is removed from flow {1}", window.WindowHandle, key);
                            newValue.Remove(window.WindowHandle);
                        }
                        return newValue;
                    });
                }

                _service.RemoveOverlayControlDirector(window);
            }
            /// <summary>
            /// This method and the ones below block until the UI thread has run the call, and do
            /// nothing when no UI thread exists.
            /// </summary>
            public void ShowLoadingMark(StartingWindow window)
            {
                _uiDispatcher?.Invoke(() => window.ShowLoadingMark());
            }

            public void HideLoadingMark(StartingWindow window)
            {
                _uiDispatcher?.Invoke(() => window.HideLoadingMark());
            }

            /// <summary>
            /// Returns an empty string when no UI thread exists, instead of the window's answer.
            /// </summary>
            public string UpdateLoadingMark(StartingWindow window, string loadingText)
            {
                if (_uiDispatcher != null)
                    return _uiDispatcher.Invoke<string>(() => window.UpdateLoadingMark(loadingText));
                else return "";
            }

            public void DisableTerminateStatus(StartingWindow window)
            {
                _uiDispatcher?.Invoke((Action)(() => window.UpdateTerminateStatusInternal(false)));
            }

            public void ShowOverlayIcon(StartingWindow window)
            {
                _uiDispatcher?.Invoke(() => window.ShowOverlayIcon());
            }

            public void HideOverlayIcon(StartingWindow window)
            {
                _uiDispatcher?.Invoke(() => window.HideOverlayIcon());
            }

            /// <summary>
            /// Handles an overlay button being dragged. For each valid app definition whose first
            /// flow is in flowIds, the new offset keeps the width and height from
            /// OriginalWinOffset, or 22 by 22 if that is missing or unreadable. With original
            /// "-30,0,22,22", a drag to (-40,5) stores "-40,5,22,22", marks the definition changed
            /// and saves an override. Dragging back to (-30,0) restores the original and clears the
            /// changed flag. For shared or custom scope it also removes the override.
            /// </summary>
            public void OnPositionChanged(Rect position, List<string> flowIds)
            {
                if (position == Rect.Empty) return;
                int x = Convert.ToInt32(position.X);
                int y = Convert.ToInt32(position.Y);

                lock (_service._options)
                {
                    if (_service._options.Profiles == null) return;

                    foreach (CALDADORProfile profile in _service._options.Profiles.Where(pp => pp.Disabled != true))
                    {
                        foreach (CALDADORAppDef appDef in profile.ApplicationDefs)
                        {
                            if (appDef.Valid != CALDADORAppStatus.Valid)
                                continue;

                            var overlayButtonImageWidth = DefaultOverlayWidth;
                            var overlayButtonImageHeight = DefaultOverlayHeight;

                            if (!string.IsNullOrEmpty(appDef.OriginalWinOffset))
                            {
                                string[] originalPosition = appDef.OriginalWinOffset.Split(',');
                                if (originalPosition.Length == 4)
                                {
                                    if (!int.TryParse(originalPosition[2], out overlayButtonImageWidth) || !int.TryParse(originalPosition[3], out overlayButtonImageHeight))
                                    {
                                        overlayButtonImageWidth = DefaultOverlayWidth;
                                        overlayButtonImageHeight = DefaultOverlayHeight;
                                    }
                                }
                            }

                            // Invariant culture keeps the stored text in the same comma-separated
                            // form that Rect.Parse and the Split below expect.
                            string newWinOffsetValue = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", x, y, overlayButtonImageWidth, overlayButtonImageHeight);

                            if (flowIds.Contains(appDef.Flows[0].Id))
                            {
                                if (appDef.WindowOffset != newWinOffsetValue && appDef.OriginalWinOffset != newWinOffsetValue)
                                {
                                    appDef.WindowOffset = newWinOffsetValue;
                                    appDef.IsChanged = true;

                                    CALDADORProfileOverrideSettingDef setting = _service._options.OverrideSettings.GetById(appDef.Flows[0].Id);
                                    if (setting == null)
                                    {
                                        var newSetting = new CALDADORProfileOverrideSettingDef()
                                        {
                                            FlowId = appDef.Flows[0].Id,
                                            WindowOffset = newWinOffsetValue,
                                            IsChanged = true,
                                        };
                                        _service._options.OverrideSettings.AddOrUpdate(newSetting);
                                    }
                                    else
                                    {
                                        setting.WindowOffset = newWinOffsetValue;
                                        setting.IsChanged = true;
                                    }

                                }
                                else if (appDef.OriginalWinOffset == newWinOffsetValue)
                                {
                                    appDef.WindowOffset = newWinOffsetValue;
                                    appDef.IsChanged = false;

                                    if (appDef.Scope == CALDADORAppScope.AllUsers || appDef.Scope == CALDADORAppScope.Custom)
                                    {
                                        _service._options.OverrideSettings.RemoveById(appDef.Flows[0].Id);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Stores the continue button's new rectangle as the app definition's WindowOffset. It
            /// does not set IsChanged or touch the override settings.
            /// </summary>
            public void OnContinueCtrlPosChanged(Rect position, List<string> flowIds)
            {
                if (position == Rect.Empty) return;
                int x = Convert.ToInt32(position.X);
                int y = Convert.ToInt32(position.Y);
                int width = Convert.ToInt32(position.Width);
                int height = Convert.ToInt32(position.Height);
                string winOffSetValue = string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", x, y, width, height);
                lock (_service._options)
                {
                    if (_service._options.Profiles == null) return;

                    foreach (CALDADORProfile profile in _service._options.Profiles.Where(pp => pp.Disabled != true))
                    {
                        foreach (CALDADORAppDef appDef in profile.ApplicationDefs)
                        {
                            if (appDef.Valid != CALDADORAppStatus.Valid)
                                continue;

                            if (flowIds.Contains(appDef.Flows[0].Id))
                            {
                                appDef.WindowOffset = winOffSetValue;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get Original Window Position
            /// </summary>
            /// <param name="flowid">flowid</param>
            /// <returns>Original Position Rect</returns>
            public Rect GetPosition(string flowid)
            {
                // Returns the parsed OriginalWinOffset of the valid app definition whose first
                // flow id matches, using a case-sensitive comparison. The loop does not stop
                // early, so the last match wins. The result is Rect.Empty when nothing matches or
                // the text cannot be parsed.
                Rect originalPosition = Rect.Empty;
                lock (_service._options)
                {
                    if (_service._options.Profiles == null) return originalPosition;
                    foreach (CALDADORProfile profile in _service._options.Profiles.Where(pp => pp.Disabled != true))
                    {
                        foreach (CALDADORAppDef appDef in profile.ApplicationDefs)
                        {
                            if (appDef.Valid != CALDADORAppStatus.Valid)
                                continue;

                            if (string.IsNullOrEmpty(appDef.OriginalWinOffset))
                                continue;

                            if (string.Compare(appDef.Flows[0].Id, flowid) == 0)
                            {
                                try
                                {
                                    originalPosition = Rect.Parse(appDef.OriginalWinOffset);
                                }
                                catch (Exception)
                                {
                                    log.Error("the original window offset is invalid, default value is used");
                                }
                            }
                        }
                    }
                }

                return originalPosition;
            }

            #region IDisposable Support
            /// <summary>
            /// Makes a second Dispose call do nothing.
            /// </summary>
            private bool disposedValue = false; // To detect redundant calls

            /// <summary>
            /// InvokeShutdown makes Dispatcher.Run return, which ends the overlay thread. With
            /// disposing false nothing is released.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        if (_uiDispatcher != null)
                        {
                            _uiDispatcher.InvokeShutdown();
                            _uiDispatcher = null;
                        }
                        if (_uiThreadStarted != null)
                        {
                            _uiThreadStarted.Dispose();
                            _uiThreadStarted = null;
                        }
                    }

                    disposedValue = true;
                }
            }
            public void Dispose()
            {
                Dispose(true);
            }

            #endregion
        }
    }
}
