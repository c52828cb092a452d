/*
 * View model for one overlay menu item. It holds the id, a display name and the hotkey text shown
 * beside it.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System.Windows.Input;

namespace Obnevio.Connector.Service
{
    public class OverlayControlItemViewModel
    {
        public OverlayControlItemViewModel(OverlayControlItem item)
        {
            Id = item.Id;
            Name = StringUtils.Truncate(item.Name, 64);

            if (item.Hotkey != null && item.Hotkey.Valid)
            {
                KeyGesture shortcut = new KeyGesture(item.Hotkey.Key, item.Hotkey.Modifiers);
                // The hotkey text is formatted for the current thread's culture. Without a valid
                // hotkey it stays null in this constructor, while the other constructor sets it to
                // empty.
                InputGestureText = shortcut.GetDisplayStringForCulture(System.Threading.Thread.CurrentThread.CurrentCulture);
            }
        }

        public OverlayControlItemViewModel(string id, string name)
        {
            Id = id;
            Name = name;
            InputGestureText = string.Empty;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// A string that describes the Modifiers and Key properties of hotkey. For example “Ctrl+C”.
        /// </summary>
        public string InputGestureText { get; private set; }
    }
}
