using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;

namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// One background flow on one window, run on a thread of its own: its works run once, then
    /// wait for Refresh (run them again) or Stop. The works talk to the window's button through
    /// Notify and wait for the user's commands through WaitForNextCommand. Each run gets a fresh
    /// flow context, so a canceled run leaves nothing behind.
    /// </summary>
    public class TaskFlowContext : ITaskOperator
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.TaskFlowContext");

        private readonly object _sync = new object();
        private readonly ITaskWorkStatusTracker _tracker;
        private readonly Func<FlowContext> _newFlowContext;
        private readonly Func<TaskFlowContext, FlowContext, List<IWork>> _buildWorks;
        private readonly int _hwnd;
        private readonly List<ITaskNotificationListener> _listeners = new List<ITaskNotificationListener>();
        private readonly Queue<ITaskCommand> _commands = new Queue<ITaskCommand>();
        private FlowContext _flowContext;
        private ITaskNotification _lastNotification;
        private Thread _thread;
        private bool _canceled;
        private bool _refresh;
        private bool _stopped;
        private bool _started;

        internal TaskFlowContext(string key, int hwnd, ITaskWorkStatusTracker tracker, Func<FlowContext> newFlowContext, Func<TaskFlowContext, FlowContext, List<IWork>> buildWorks)
        {
            Key = key;
            _hwnd = hwnd;
            _tracker = tracker;
            _newFlowContext = newFlowContext;
            _buildWorks = buildWorks;
            _flowContext = newFlowContext();
        }

        internal string Key { get; private set; }

        /// <summary>
        /// False once the thread has ended after Stop.
        /// </summary>
        internal bool IsActive => _thread == null || _thread.IsAlive;

        public bool IsCanceled
        {
            get
            {
                lock (_sync)
                {
                    return _canceled || _stopped;
                }
            }
        }

        public FlowContext GetFlowContext()
        {
            return _flowContext;
        }

        public int GetStartWorkingWindow()
        {
            return _hwnd;
        }

        internal void Start()
        {
            _thread = new Thread(Run);
            _thread.Name = "Task " + Key;
            _thread.IsBackground = true;
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                FlowContext context;
                lock (_sync)
                {
                    if (_stopped) break;
                    // The context made with the task serves its first run; each later run gets a new one.
                    if (_started) _flowContext = _newFlowContext();
                    _started = true;
                    context = _flowContext;
                    _canceled = false;
                    _commands.Clear();
                }
                _tracker.OnTaskStatusChanged(this, TaskWorkStatus.Running);
                try
                {
                    foreach (IWork work in _buildWorks(this, context))
                    {
                        if (IsCanceled || !work.Execute(context)) break;
                    }
                }
                catch (CALDADORFlowBreakException)
                {
                    log.InfoFormat("task {0} breaks", Key);
                }
                catch (Exception ex)
                {
                    log.Error(string.Format("task {0} fails", Key), ex);
                    if (!IsCanceled)
                        Notify(new ErrorOccuredNotification(ex.Message));
                }

                lock (_sync)
                {
                    context.Dispose();
                    if (!_stopped && !_refresh)
                    {
                        _tracker.OnTaskStatusChanged(this, TaskWorkStatus.Ready);
                        while (!_stopped && !_refresh) Monitor.Wait(_sync);
                    }
                    _refresh = false;
                }
            }
            log.InfoFormat("task {0} stops", Key);
            _tracker.OnTaskStatusChanged(this, TaskWorkStatus.ReadyStop);
        }

        /// <summary>
        /// Remembers the notification and hands it to every listener.
        /// </summary>
        public void Notify(ITaskNotification notification)
        {
            ITaskNotificationListener[] listeners;
            lock (_sync)
            {
                _lastNotification = notification;
                listeners = _listeners.ToArray();
            }
            foreach (var listener in listeners)
                listener.HandleMessage(notification);
        }

        public ITaskNotification GetLastNotification()
        {
            return _lastNotification;
        }

        /// <summary>
        /// Blocks until a command comes, or returns null once the task is canceled or stopped. The
        /// window counts as idle while the task waits.
        /// </summary>
        public ITaskCommand WaitForNextCommand()
        {
            lock (_sync)
            {
                if (_commands.Count == 0 && !_canceled && !_stopped)
                {
                    _tracker.OnTaskStatusChanged(this, TaskWorkStatus.Ready);
                    while (_commands.Count == 0 && !_canceled && !_stopped) Monitor.Wait(_sync);
                }
                if (_canceled || _stopped) return null;
                _tracker.OnTaskStatusChanged(this, TaskWorkStatus.Running);
                return _commands.Dequeue();
            }
        }

        /// <summary>
        /// A listener added late gets the last notification at once.
        /// </summary>
        public void AddOrUpdateTaskNotificationListener(ITaskNotificationListener listener)
        {
            ITaskNotification last;
            lock (_sync)
            {
                if (!_listeners.Contains(listener)) _listeners.Add(listener);
                last = _lastNotification;
            }
            if (last != null) listener.HandleMessage(last);
        }

        public void ExecuteCommand(ITaskCommand command)
        {
            lock (_sync)
            {
                _commands.Enqueue(command);
                Monitor.PulseAll(_sync);
            }
        }

        public void Refresh()
        {
            Interrupt(true);
        }

        /// <summary>
        /// Ends the current run; with promptDialog the user confirms the message first.
        /// </summary>
        public bool Cancel(bool promptDialog, string message = null)
        {
            if (promptDialog && MessageBox.Show(message, "", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return false;
            Interrupt();
            return true;
        }

        /// <summary>
        /// Ends the task; immediately also ends the run in progress, otherwise the task ends once
        /// the run does.
        /// </summary>
        public void Stop(bool immediately)
        {
            lock (_sync)
            {
                _stopped = true;
                Monitor.PulseAll(_sync);
            }
            if (immediately) Interrupt();
        }

        /// <summary>
        /// Ends the current run, with refresh to run again. The flow is terminated outside the lock:
        /// that reaches the window's thread, which takes the lock too.
        /// </summary>
        private void Interrupt(bool refresh = false)
        {
            FlowContext context;
            lock (_sync)
            {
                _refresh |= refresh;
                _canceled = true;
                context = _flowContext;
                Monitor.PulseAll(_sync);
            }
            context.ForceTerminate();
        }
    }
}
