using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The state of one running flow: its tokens, deferred works, windows, control trees and the
    /// providers that reach the UI. The works of the flow share it on the flow's thread.
    /// </summary>
    public sealed class FlowContext : IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.FlowContext");

        /// <summary>
        /// Set while a work drives the mouse or keyboard of some window; all flows share it.
        /// </summary>
        private static int _nonInteractiveTaskRunning;

        private readonly CALDADORFlowDef _flowDef;
        private readonly Dispatcher _mainDispatcher;
        private readonly object _sync = new object();
        private Dictionary<string, LFCTokenValue> _tokens = new Dictionary<string, LFCTokenValue>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<DeferredExecutionIdentifier, IWork> _deferredWorks = new Dictionary<DeferredExecutionIdentifier, IWork>();
        private Dictionary<string, object> _objectProperties = new Dictionary<string, object>();
        private Dictionary<int, XmlDocument> _controlTrees = new Dictionary<int, XmlDocument>();
        private List<WfInstanceEntryData> _workflowStartingEntries = new List<WfInstanceEntryData>();
        private volatile bool _forceTerminated;

        public FlowContext(CALDADORFlowDef flowDef, Dispatcher mainDispatcher)
        {
            _flowDef = flowDef;
            _mainDispatcher = mainDispatcher;
        }

        public string FlowId
        {
            get { return _flowDef.Id; }
        }

        public string NextFlowId
        {
            get { return _flowDef.NextId; }
        }

        public bool IsComplete { get; set; }

        public bool RunSuccess { get; set; }

        public bool IsForceTerminated
        {
            get { return _forceTerminated; }
        }

        /// <summary>
        /// Asks the running works to stop; they look at IsForceTerminated between their steps.
        /// </summary>
        public void ForceTerminate()
        {
            log.InfoFormat("terminate flow {0}", FlowId);
            _forceTerminated = true;
            if (LoadingMaskProvider != null)
                LoadingMaskProvider.DisableTerminateStatus(SourceWindow);
        }

        public int SourceWindow { get; set; }

        public int WorkingWindow { get; set; }

        public LFCWindowType WorkingWindowType { get; set; }

        public IStartingWindowStateProvider WindowStateProvider { get; set; }

        public IntPtr ContextWindow { get; set; }

        public bool PreferWeb { get; set; }

        public string BrowserUrl { get; set; }

        public string OutputFile { get; set; }

        public List<string> ImportSourceFiles { get; set; }

        public IFlowLoadingMaskProvider LoadingMaskProvider { get; set; }

        public IBalloonNotificationProvider NotificationProvider { get; set; }

        public IRequireUserInputHandler RequireUserInputHandler { get; set; }

        public bool ShowWorkflowConfirmDialog { get; set; }

        public IntPtr ConfirmDialogOwnerHwnd { get; set; }

        public CALDADORFlowDef GetFlowDefinition()
        {
            return _flowDef;
        }

        #region Tokens

        /// <summary>
        /// Tokens are kept under the name given, such as "%(Invoice)"; case does not matter.
        /// </summary>
        public void AddOrUpdateToken(string name, LFCTokenValue value)
        {
            lock (_sync)
                _tokens[name] = value;
        }

        public bool TryGetToken(string name, out LFCTokenValue value)
        {
            lock (_sync)
                return _tokens.TryGetValue(name, out value);
        }

        public ICollection<string> GetAllTokenNames()
        {
            lock (_sync)
                return new List<string>(_tokens.Keys);
        }

        #endregion

        #region Deferred works

        /// <summary>
        /// A work registered under an identifier equal to an earlier one replaces it.
        /// </summary>
        public void AddOrUpdateDeferredWork(DeferredExecutionIdentifier id, IWork work)
        {
            lock (_sync)
                _deferredWorks[id] = work;
        }

        public ICollection<DeferredExecutionIdentifier> GetAllDeferredWorks()
        {
            lock (_sync)
                return new List<DeferredExecutionIdentifier>(_deferredWorks.Keys);
        }

        /// <summary>
        /// Runs the deferred work registered under the identifier; false when there is none.
        /// </summary>
        public bool ExecuteWork(DeferredExecutionIdentifier id)
        {
            IWork work;
            lock (_sync)
            {
                if (!_deferredWorks.TryGetValue(id, out work))
                    return false;
            }
            return work.Execute(this);
        }

        #endregion

        public object GetObjectProperty(string name)
        {
            object value;
            lock (_sync)
                return _objectProperties.TryGetValue(name, out value) ? value : null;
        }

        public void SetObjectProperty(string name, object value)
        {
            lock (_sync)
                _objectProperties[name] = value;
        }

        #region Control trees

        public bool IsControlTreeExist(int hwnd)
        {
            lock (_sync)
                return _controlTrees.ContainsKey(hwnd);
        }

        /// <summary>
        /// Keeps the tree as the one of the current working window.
        /// </summary>
        public void SetControlTree(XmlDocument tree)
        {
            lock (_sync)
                _controlTrees[WorkingWindow] = tree;
        }

        /// <summary>
        /// The tree of the current working window, or null when it was never built.
        /// </summary>
        public XmlDocument GetControlTree()
        {
            XmlDocument tree;
            lock (_sync)
                return _controlTrees.TryGetValue(WorkingWindow, out tree) ? tree : null;
        }

        public string ControlTree
        {
            get
            {
                XmlDocument tree = GetControlTree();
                return tree == null ? string.Empty : tree.OuterXml;
            }
        }

        #endregion

        /// <summary>
        /// Grants the one slot for driving mouse and keyboard; false while another work holds it.
        /// Disposing workItem gives the slot back.
        /// </summary>
        public bool BeginNonInteractiveTask(out IDisposable workItem)
        {
            workItem = null;
            if (Interlocked.CompareExchange(ref _nonInteractiveTaskRunning, 1, 0) != 0)
                return false;
            workItem = new NonInteractiveTask();
            return true;
        }

        private sealed class NonInteractiveTask : IDisposable
        {
            private int _disposed;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref _disposed, 1) == 0)
                    Interlocked.Exchange(ref _nonInteractiveTaskRunning, 0);
            }
        }

        public void AddWorkflowStartingEntry(WfInstanceEntryData entry)
        {
            lock (_sync)
                _workflowStartingEntries.Add(entry);
        }

        public List<WfInstanceEntryData> GetWorkflowStartingEntries()
        {
            lock (_sync)
                return new List<WfInstanceEntryData>(_workflowStartingEntries);
        }

        #region UI

        public void ShowBalloonNotification(string notification)
        {
            if (NotificationProvider != null)
                NotificationProvider.ShowBalloonNotification(notification);
        }

        /// <summary>
        /// Returns the text the loading mark shows, which is the text given when there is no mark.
        /// </summary>
        public string UpdateLoadingMark(string loadingText)
        {
            return LoadingMaskProvider == null ? loadingText : LoadingMaskProvider.UpdateLoadingMark(SourceWindow, loadingText);
        }

        public void HideLoadingMark()
        {
            if (LoadingMaskProvider != null)
                LoadingMaskProvider.HideLoadingMark(SourceWindow);
        }

        public void ShowOverlayIcon()
        {
            if (LoadingMaskProvider != null)
                LoadingMaskProvider.ShowOverlayIcon(SourceWindow);
        }

        public void HideOverlayIcon()
        {
            if (LoadingMaskProvider != null)
                LoadingMaskProvider.HideOverlayIcon(SourceWindow);
        }

        /// <summary>
        /// Runs the action on the main dispatcher's thread and waits for it, or with asynchronous
        /// only queues it there. Without a dispatcher, or on its thread, the action runs at once.
        /// </summary>
        public void InvokeOnUIThread(Action action, bool asynchronous = false)
        {
            if (_mainDispatcher == null || _mainDispatcher.CheckAccess())
                action();
            else if (asynchronous)
                _mainDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
            else
                _mainDispatcher.Invoke(DispatcherPriority.Normal, action);
        }

        /// <summary>
        /// Runs the function on the main dispatcher's thread and returns its result; it always
        /// waits, whatever asynchronous says.
        /// </summary>
        public T InvokeOnUIThread<T>(Func<T> func, bool asynchronous = false)
        {
            if (_mainDispatcher == null || _mainDispatcher.CheckAccess())
                return func();
            return (T)_mainDispatcher.Invoke(DispatcherPriority.Normal, func);
        }

        #endregion

        /// <summary>
        /// Copies the tokens and workflow starting entries of this flow into another context.
        /// </summary>
        internal void CopyStateTo(FlowContext other)
        {
            lock (_sync)
            {
                foreach (var token in _tokens)
                    other.AddOrUpdateToken(token.Key, token.Value);
                foreach (var entry in _workflowStartingEntries)
                    other.AddWorkflowStartingEntry(entry);
                other.ShowWorkflowConfirmDialog = ShowWorkflowConfirmDialog;
                other.ConfirmDialogOwnerHwnd = ConfirmDialogOwnerHwnd;
            }
        }

        /// <summary>
        /// Frees the snapshots and other disposable objects the works left in the context.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                foreach (object value in _objectProperties.Values)
                {
                    IDisposable disposable = value as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                _objectProperties.Clear();
                _deferredWorks.Clear();
                _controlTrees.Clear();
            }
        }
    }
}
