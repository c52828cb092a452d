namespace Obnevio.Connector.Utils
{
    using System;
    using System.IO;
    using System.Windows.Input;
    using Obnevio.Connector.Models;

    /// <summary>
    /// Hotkey descriptions and the per-user hotkeys of shared flows.
    /// </summary>
    public static class KeyboardUtil
    {
        private const string HotkeyFolderName = "Hotkeys";

        /// <summary>
        /// The key of a description written by GetDescription; Key.None when it names no key.
        /// </summary>
        public static Key FromDescription(string description)
        {
            Key key;
            if (string.IsNullOrEmpty(description) || !Enum.TryParse(description, true, out key) || !Enum.IsDefined(typeof(Key), key))
                return Key.None;
            return key;
        }

        public static string GetDescription(Key key)
        {
            return key.ToString();
        }

        /// <summary>
        /// A hotkey needs a key that is no modifier itself, and Ctrl, Alt or Windows with it
        /// unless it is a function key.
        /// </summary>
        public static bool IsValidHotkey(Key key, ModifierKeys modifiers)
        {
            switch (key)
            {
                case Key.None:
                case Key.LeftCtrl:
                case Key.RightCtrl:
                case Key.LeftAlt:
                case Key.RightAlt:
                case Key.LeftShift:
                case Key.RightShift:
                case Key.LWin:
                case Key.RWin:
                case Key.System:
                    return false;
            }
            if (key >= Key.F1 && key <= Key.F24)
                return true;
            return (modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Windows)) != ModifierKeys.None;
        }

        /// <summary>
        /// The text of a hotkey as it is shown, e.g. "Ctrl+Shift+F8"; empty when it is none or not
        /// valid.
        /// </summary>
        public static string GetDisplayText(CALDADORHotkey hotkey)
        {
            if (hotkey == null || !hotkey.Valid)
                return string.Empty;
            string text = string.Empty;
            if ((hotkey.Modifiers & ModifierKeys.Control) != 0) text += "Ctrl+";
            if ((hotkey.Modifiers & ModifierKeys.Alt) != 0) text += "Alt+";
            if ((hotkey.Modifiers & ModifierKeys.Shift) != 0) text += "Shift+";
            if ((hotkey.Modifiers & ModifierKeys.Windows) != 0) text += "Win+";
            return text + GetDescription(hotkey.Key);
        }

        /// <summary>
        /// Stores the user's own hotkey of a shared flow, in a hidden Hotkeys folder; the profile
        /// loading puts it in place of the profile's. Write errors reach the caller.
        /// </summary>
        public static void WriteHotkey(string flowId, CALDADORHotkey hotkey)
        {
            string dirPath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), HotkeyFolderName);
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath).Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            CALDADORSerializer.Serialize(hotkey, Path.Combine(dirPath, flowId));
        }

        /// <summary>
        /// The user's own hotkey of a shared flow; null when the user has none or it can't be read.
        /// </summary>
        public static CALDADORHotkey ReadHotkey(string flowId)
        {
            try
            {
                string filepath = Path.Combine(IOUtil.GetPersonalAppDataFolder(), HotkeyFolderName, flowId);
                if (File.Exists(filepath))
                    return (CALDADORHotkey)CALDADORSerializer.Deserialize(filepath, typeof(CALDADORHotkey));
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
