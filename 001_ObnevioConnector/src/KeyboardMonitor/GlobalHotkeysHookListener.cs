/*
 * Start creates a background thread that installs a keyboard hook for the whole desktop and pumps
 * messages until Stop posts WM_QUIT to it. On that thread HookProc turns each key press into a Key
 * and the modifiers held, and OnKeyDown hands them to every registered Hotkey, which compares them
 * to its own combination. The hotkey list is shared between the caller's thread and the hook
 * thread, so every access to it locks the list. Hotkeys are added with Add before or while
 * running, and Stop both unhooks the keyboard and clears the list.
 */
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Input;

namespace Obnevio.Connector.KeyboardMonitor
{
    /// <summary>
    /// Watches the keyboard of the whole desktop through a low-level hook, on a thread of its own
    /// that pumps the hook's messages, and raises the hotkeys that match a key press. Keys are
    /// passed on to the applications.
    /// </summary>
    public class GlobalHotkeysHookListener : IDisposable
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.GlobalHotkeysHookListener");

        private const int WH_KEYBOARD_LL = 13;
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const uint WM_QUIT = 0x0012;

        private readonly List<Hotkey> _hotkeys = new List<Hotkey>();
        /// <summary>
        /// Holding the delegate in a field keeps it alive; native code keeps only a function
        /// pointer, and a collected delegate would crash the hook.
        /// </summary>
        private Methods.LowLevelKeyboardProc _hookProc;
        private Thread _hookThread;
        /// <summary>
        /// Stop needs this id because PostThreadMessage targets the message queue of the hook
        /// thread.
        /// </summary>
        private uint _hookThreadId;

        public void Add(Hotkey hotkey)
        {
            lock (_hotkeys)
            {
                _hotkeys.Add(hotkey);
            }
        }

        public void Start()
        {
            // A second Start while the thread runs does nothing.
            if (_hookThread != null) return;
            using (var started = new ManualResetEvent(false))
            {
                _hookProc = HookProc;
                _hookThread = new Thread(() =>
                {
                    _hookThreadId = Methods.GetCurrentThreadId();
                    // A low-level hook is called on the thread that installed it, and only while
                    // that thread pumps messages. Thread id 0 hooks every thread of the desktop.
                    IntPtr hook = Methods.SetWindowsHookEx(WH_KEYBOARD_LL, _hookProc, Methods.GetModuleHandle(null), 0);
                    if (hook == IntPtr.Zero)
                        log.ErrorFormat("fail to hook the keyboard: {0}", Marshal.GetLastWin32Error());
                    // Start returns only after the hook was tried; a failed hook is only logged,
                    // and the thread still runs until Stop.
                    started.Set();
                    Methods.MSG msg;
                    // GetMessage returns 0 for WM_QUIT and -1 on error, so either one ends the
                    // loop and leads to the unhook.
                    while (Methods.GetMessage(out msg, IntPtr.Zero, 0, 0) > 0)
                    {
                    }
                    if (hook != IntPtr.Zero)
                        Methods.UnhookWindowsHookEx(hook);
                });
                _hookThread.IsBackground = true;
                _hookThread.Start();
                started.WaitOne();
            }
        }

        /// <summary>
        /// Unhooks the keyboard and forgets the hotkeys; the service adds them again before the
        /// next Start.
        /// </summary>
        public void Stop()
        {
            if (_hookThread != null)
            {
                // Join waits until the thread has unhooked, so no HookProc call reaches the
                // hotkeys after they are cleared.
                Methods.PostThreadMessage(_hookThreadId, WM_QUIT, IntPtr.Zero, IntPtr.Zero);
                _hookThread.Join();
                _hookThread = null;
            }
            lock (_hotkeys)
            {
                _hotkeys.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam)
        {
            // A negative code must be passed on without being handled. Key releases are ignored.
            if (code >= 0 && (wParam.ToInt32() == WM_KEYDOWN || wParam.ToInt32() == WM_SYSKEYDOWN))
            {
                try
                {
                    // The first field of KBDLLHOOKSTRUCT is the virtual key code.
                    OnKeyDown(KeyInterop.KeyFromVirtualKey(Marshal.ReadInt32(lParam)), GetModifiers());
                }
                catch (Exception ex)
                {
                    log.Error("fail to handle the hotkey", ex);
                }
            }
            // Keys are always passed on, so hotkeys never swallow input.
            return Methods.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
        }

        /// <summary>
        /// Raises every hotkey of this key and modifiers.
        /// </summary>
        internal void OnKeyDown(Key key, ModifierKeys modifiers)
        {
            Hotkey[] hotkeys;
            lock (_hotkeys)
            {
                // Handlers run on a copy of the list, outside the lock, so an Add or Stop from
                // another thread cannot change the list while it is walked.
                hotkeys = _hotkeys.ToArray();
            }
            foreach (var hotkey in hotkeys)
            {
                hotkey.OnKeyDown(key, modifiers);
            }
        }

        private static ModifierKeys GetModifiers()
        {
            // The modifiers are read as they are when the hook runs. A match needs the exact set,
            // so Ctrl+Shift+F does not raise a Ctrl+F hotkey.
            var modifiers = ModifierKeys.None;
            if (IsDown(0x11)) modifiers |= ModifierKeys.Control;   // VK_CONTROL
            if (IsDown(0x12)) modifiers |= ModifierKeys.Alt;       // VK_MENU
            if (IsDown(0x10)) modifiers |= ModifierKeys.Shift;     // VK_SHIFT
            if (IsDown(0x5B) || IsDown(0x5C)) modifiers |= ModifierKeys.Windows; // VK_LWIN, VK_RWIN
            return modifiers;
        }

        private static bool IsDown(int virtualKey)
        {
            // Bit 0x8000 of the result is set while the key is held down.
            return (Methods.GetAsyncKeyState(virtualKey) & 0x8000) != 0;
        }
    }
}
