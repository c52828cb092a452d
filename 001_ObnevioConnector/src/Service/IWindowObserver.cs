/*
 * Window event kinds and the observer contract. Notify takes the same seven arguments, in the same
 * order, as a Win32 WinEvent hook callback, with the window handle as int.
 */
using System;
using System.Windows;
using System.Management;
using System.Windows.Interop;
using System.Collections.Concurrent;

using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Native;

namespace Obnevio.Connector.Service
{
    public enum WindowEventType
    {
        Create,
        Destroy,
        Show,
        Hide,
        Activate,
        Change,
        Reload,
        Ready
    }

    public interface IWindowObserver
    {
        void OnWindowEvent(WindowEventType type, int hWnd);
        void Notify(IntPtr winEventHookHandle, uint accEvent, int windowHandle, int objectId, int childId, uint eventThreadId, uint eventTimeInMilliseconds);
    }
}
