/*
 * Runs two out-of-context WinEvent hooks on a background thread that the constructor starts, and
 * the constructor blocks until the hooks are set and that thread's id is known. The thread's
 * message loop lets the system deliver events to OnWinEvent. OnWinEvent hands each event to the
 * observer, turns window-level ones into WindowEventType calls, and keeps windows created but not
 * yet shown in _creating for GetWindowState. Dispose posts WM_QUIT, and the thread unhooks before
 * Join returns.
 */
using Obnevio.Connector.Native;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Obnevio.Connector.Flows
{
    /// <summary>
    /// Listens to the accessibility events of all other processes' windows on a thread of its own
    /// that pumps the hooks' messages. Every event goes to the observer as it came; those of
    /// top-level windows themselves are also turned into window events. A window counts as Ready
    /// once shown; one created and not yet shown, or one not visible, is Unknown.
    /// </summary>
    internal class WindowEventDispatcher : IStartingWindowStateProvider, IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.WindowEventDispatcher");

        /// <summary>
        /// Each hook covers a whole range, FOREGROUND through MINIMIZEEND and CREATE through
        /// VALUECHANGE, so every event id in between reaches Notify, while only the ids in
        /// OnWinEvent's switch yield window events.
        /// </summary>
        private const uint EVENT_SYSTEM_FOREGROUND = 0x0003;
        private const uint EVENT_SYSTEM_MINIMIZEEND = 0x0017;
        private const uint EVENT_OBJECT_CREATE = 0x8000;
        private const uint EVENT_OBJECT_DESTROY = 0x8001;
        private const uint EVENT_OBJECT_SHOW = 0x8002;
        private const uint EVENT_OBJECT_HIDE = 0x8003;
        private const uint EVENT_OBJECT_NAMECHANGE = 0x800C;
        private const uint EVENT_OBJECT_VALUECHANGE = 0x800E;
        private const uint WINEVENT_SKIPOWNPROCESS = 0x0002;
        private const uint WM_QUIT = 0x0012;

        private readonly IWindowObserver _observer;
        /// <summary>
        /// Holds the handles of windows seen created and not yet shown or destroyed; only the keys
        /// matter. It is written on the hook thread and read by GetWindowState on callers' threads,
        /// hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<int, StartingWindowState> _creating = new ConcurrentDictionary<int, StartingWindowState>();
        /// <summary>
        /// Held in a field so the delegate stays reachable while native code holds a pointer to it;
        /// a delegate built inline in the call could be collected before a later callback.
        /// </summary>
        private readonly Methods.WinEventProc _proc;
        private Thread _thread;
        private uint _threadId;

        public WindowEventDispatcher(IWindowObserver observer)
        {
            _observer = observer;
            _proc = OnWinEvent;
            using (var started = new ManualResetEvent(false))
            {
                _thread = new Thread(() =>
                {
                    _threadId = Methods.GetCurrentThreadId();
                    // Process and thread 0 hook every process; out-of-context callbacks arrive
                    // through this thread's message queue, so hooks and loop share one thread.
                    IntPtr system = Methods.SetWinEventHook(EVENT_SYSTEM_FOREGROUND, EVENT_SYSTEM_MINIMIZEEND, IntPtr.Zero, _proc, 0, 0, WINEVENT_SKIPOWNPROCESS);
                    IntPtr objects = Methods.SetWinEventHook(EVENT_OBJECT_CREATE, EVENT_OBJECT_VALUECHANGE, IntPtr.Zero, _proc, 0, 0, WINEVENT_SKIPOWNPROCESS);
                    // Failure is only logged and the event is still set, so the constructor never
                    // hangs, but no events arrive.
                    if (system == IntPtr.Zero || objects == IntPtr.Zero)
                        log.Error("fail to hook the window events");
                    started.Set();
                    Methods.MSG msg;
                    // The body stays empty because callbacks are delivered while GetMessage waits;
                    // a result of 0 (WM_QUIT) or -1 ends the loop.
                    while (Methods.GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
                    {
                    }
                    if (system != IntPtr.Zero) Methods.UnhookWinEvent(system);
                    if (objects != IntPtr.Zero) Methods.UnhookWinEvent(objects);
                });
                _thread.IsBackground = true;
                _thread.Start();
                started.WaitOne();
            }
        }

        public IStartingWindowStateProvider GetStartingWindowStateProvider()
        {
            return this;
        }

        public StartingWindowState GetWindowState(int handle)
        {
            // A handle just created stays Unknown until its SHOW event removes it from _creating;
            // after that it is Ready only while IsWindowVisible holds.
            if (handle == 0 || _creating.ContainsKey(handle) || !Methods.IsWindowVisible(new IntPtr(handle)))
                return StartingWindowState.Unknown;
            return StartingWindowState.Ready;
        }

        private void OnWinEvent(IntPtr hook, uint eventType, int hwnd, int objectId, int childId, uint eventThread, uint eventTime)
        {
            try
            {
                _observer.Notify(hook, eventType, hwnd, objectId, childId, eventThread, eventTime);

                // Only events of a window itself (OBJID_WINDOW, CHILDID_SELF) say something of it.
                if (hwnd == 0 || objectId != 0 || childId != 0) return;
                StartingWindowState state;
                switch (eventType)
                {
                    case EVENT_OBJECT_CREATE:
                        _creating[hwnd] = StartingWindowState.Unknown;
                        _observer.OnWindowEvent(WindowEventType.Create, hwnd);
                        break;
                    case EVENT_OBJECT_DESTROY:
                        _creating.TryRemove(hwnd, out state);
                        _observer.OnWindowEvent(WindowEventType.Destroy, hwnd);
                        break;
                    case EVENT_OBJECT_SHOW:
                        _observer.OnWindowEvent(WindowEventType.Show, hwnd);
                        // Ready follows Show only for the first show after a create seen here;
                        // windows that existed before the hooks, or are shown again, get Show
                        // alone.
                        if (_creating.TryRemove(hwnd, out state))
                            _observer.OnWindowEvent(WindowEventType.Ready, hwnd);
                        break;
                    case EVENT_OBJECT_HIDE:
                        _observer.OnWindowEvent(WindowEventType.Hide, hwnd);
                        break;
                    case EVENT_SYSTEM_FOREGROUND:
                        _observer.OnWindowEvent(WindowEventType.Activate, hwnd);
                        break;
                    case EVENT_OBJECT_NAMECHANGE:
                        _observer.OnWindowEvent(WindowEventType.Change, hwnd);
                        break;
                }
            }
            catch (Exception ex)
            {
                log.Error("fail to dispatch the window event", ex);
            }
        }

        public void Dispose()
        {
            if (_thread != null)
            {
                // Join waits until both hooks are removed; setting _thread to null makes a second
                // Dispose do nothing.
                Methods.PostThreadMessage(_threadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
                _thread.Join();
                _thread = null;
            }
        }
    }
}
