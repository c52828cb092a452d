using System;
using System.Windows.Input;

namespace Obnevio.Connector.KeyboardMonitor
{
    public class HotkeyArgs : EventArgs
    {
        public HotkeyArgs(object tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// The tag given to the hotkey; the service passes the ids of the flows sharing it.
        /// </summary>
        public object Tag { get; private set; }
    }

    /// <summary>
    /// One key and modifier combination watched by GlobalHotkeysHookListener.
    /// </summary>
    public class Hotkey
    {
        public Hotkey(KeyGesture gesture, object tag)
            : this(gesture.Key, gesture.Modifiers, tag)
        {
        }

        internal Hotkey(Key key, ModifierKeys modifiers, object tag)
        {
            Key = key;
            Modifiers = modifiers;
            Tag = tag;
        }

        public event EventHandler<HotkeyArgs> HotkeyDown;

        public Key Key { get; private set; }

        public ModifierKeys Modifiers { get; private set; }

        public object Tag { get; private set; }

        /// <summary>
        /// Raises HotkeyDown when the pressed key and the modifiers held are exactly this
        /// combination.
        /// </summary>
        internal void OnKeyDown(Key key, ModifierKeys modifiers)
        {
            if (key == Key && modifiers == Modifiers)
                HotkeyDown?.Invoke(this, new HotkeyArgs(Tag));
        }
    }
}
