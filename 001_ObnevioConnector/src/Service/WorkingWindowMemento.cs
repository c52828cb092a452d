/*
 * Keeps starting-window information keyed by window handle in a thread-safe ConcurrentDictionary.
 */
using System.Collections.Generic;

namespace Obnevio.Connector.Service
{
    class WorkingWindowMemento
    {
        private System.Collections.Concurrent.ConcurrentDictionary<int, StartingWindowInfo> _historyDict;

        public WorkingWindowMemento()
        {
            _historyDict=new System.Collections.Concurrent.ConcurrentDictionary<int, StartingWindowInfo>();
        }
        public System.Collections.Generic.ICollection<StartingWindowInfo> GetAllMemento()
        {
            // ConcurrentDictionary.Values returns a snapshot, so later additions or removals do
            // not appear in it.
            return _historyDict.Values;
        }
        public StartingWindowInfo GetMemetoWindow(int hWnd)
        {
            // Throws KeyNotFoundException for a handle that was never added or has been removed.
            return _historyDict[hWnd];
        }
        public void AddToMemento(StartingWindowInfo info)
        {
            // A second entry for the same handle is ignored and the first one stays; removing an
            // unknown handle does nothing.
            _ = _historyDict.TryAdd(info.WindowHandle, info);
        }
        public void RemoveMementoWindow(int hWnd)
        {
            _ = _historyDict.TryRemove(hWnd, out _);
        }
        public void ClearMemento()
        {
            _historyDict.Clear();
        }
    }
}
