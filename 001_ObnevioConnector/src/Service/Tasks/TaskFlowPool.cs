/*
 * Keeps one background flow context per key in a concurrent dictionary. The first request for a
 * key creates and starts the context, and later requests get the stored one back. Each context is
 * given two factories: one builds a FlowContext bound to the window handle and to the dispatcher
 * of the thread that built the pool, and one turns the flow's steps into a list of works. Contexts
 * leave the pool through Remove, ClearInactiveTasks or Clear, and only Clear also stops them.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// The background flows that run, one per flow and window key. A flow's search step (open the
    /// desktop client, or open web access) becomes a search work and a work that answers the
    /// user's commands on the results; its other steps run as they would in any flow.
    /// </summary>
    public class TaskFlowPool
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.TaskFlowPool");

        /// <summary>
        /// Keyed by the caller's key, so a second flow asked for under a key already held gets the
        /// running context, not a new one.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskFlowContext> _tasks = new ConcurrentDictionary<string, TaskFlowContext>();
        private readonly ITaskWorkStatusTracker _tracker;
        private readonly StartingWindowManager _windowManager;
        private readonly IRequireUserInputHandler _requireUserInputHandler;
        private readonly Dispatcher _mainDispatcher;

        public TaskFlowPool(ITaskWorkStatusTracker tracker, StartingWindowManager windowManager, IRequireUserInputHandler requireUserInputHandler)
        {
            _tracker = tracker;
            _windowManager = windowManager;
            _requireUserInputHandler = requireUserInputHandler;
            // CurrentDispatcher belongs to the constructing thread, so the pool must be built on
            // the thread whose dispatcher the flow contexts are meant to use.
            _mainDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// The running task of the key, or a new one started for the flow on the window.
        /// </summary>
        public ITaskOperator CreateTaskOperator(CALDADORFlowDef flow, int hWnd, string key)
        {
            TaskFlowContext created = null;
            // GetOrAdd may run the factory more than once when calls race, but it stores one
            // result. Recording the instance this call built lets the check below start only the
            // one that was stored; a losing instance is dropped without being started.
            var task = _tasks.GetOrAdd(key, k => created = new TaskFlowContext(k, hWnd, _tracker, () => NewFlowContext(flow, hWnd), (t, c) => BuildWorks(t, c, flow)));
            if (task == created)
            {
                log.InfoFormat("start background flow {0}", key);
                task.Start();
            }
            return task;
        }

        public void Remove(TaskFlowContext context)
        {
            ((ICollection<KeyValuePair<string, TaskFlowContext>>)_tasks).Remove(new KeyValuePair<string, TaskFlowContext>(context.Key, context));
        }

        public void Clear()
        {
            foreach (var task in _tasks.Values)
                task.Stop(true);
            _tasks.Clear();
        }

        /// <summary>
        /// Drops the tasks whose thread has ended.
        /// </summary>
        public void ClearInactiveTasks()
        {
            // Enumerating a ConcurrentDictionary while removing from it is allowed, and each
            // removal matches by the pair, as in Remove.
            foreach (var task in _tasks.Values.Where(t => !t.IsActive))
                Remove(task);
        }

        private FlowContext NewFlowContext(CALDADORFlowDef flow, int hWnd)
        {
            var context = new FlowContext(flow, _mainDispatcher);
            context.SourceWindow = hWnd;
            context.WorkingWindow = hWnd;
            context.ContextWindow = new System.IntPtr(hWnd);
            context.PreferWeb = flow.PreferWeb;
            context.LoadingMaskProvider = _windowManager;
            context.WindowStateProvider = _windowManager;
            // Left null when the tracker does not implement the notification interface.
            context.NotificationProvider = _tracker as IBalloonNotificationProvider;
            context.RequireUserInputHandler = _requireUserInputHandler;
            return context;
        }

        private static List<IWork> BuildWorks(TaskFlowContext task, FlowContext context, CALDADORFlowDef flow)
        {
            // The works run in list order: the flow's pre-works, then each step's works in step
            // order, then the post-works.
            var works = new List<IWork>(WorkFactory.CreatePreWork(context, flow));
            foreach (CALDADORStepDef step in flow.Steps)
            {
                switch (BuiltInConstant.Convert(step.Type))
                {
                    case CALDADORBuiltInStep.OpenLFClient:
                        var openClient = new OpenLFClient(step);
                        var handler = new OpenLFClientCredentialHandler(openClient, context);
                        // The search work and the open work below share one credential handler,
                        // and the open work is given the search work itself.
                        var search = new SearchRepositoryTaskWork(task, handler, openClient.Query, openClient.SearchTimeOut);
                        works.Add(search);
                        works.Add(new OpenClientSearchTaskWork(task, openClient, handler, search));
                        break;
                    case CALDADORBuiltInStep.OpenWAUrl:
                        var openWA = new OpenWAUrlWrapper(new OpenWAUrl(step));
                        works.Add(new SearchRepositoryFromWATaskWork(task, new OpenBRANOVIOCredentialHandler(openWA, context), openWA));
                        works.Add(new OpenWASearchTaskWork(task, openWA));
                        break;
                    default:
                        works.AddRange(WorkFactory.CreateWork(context, step));
                        break;
                }
            }
            works.AddRange(WorkFactory.CreatePostWork(context));
            return works;
        }
    }
}
