using Obnevio.Connector.Models;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The flows shown by one overlay button of a window.
    /// </summary>
    public class OverlayControlContent
    {
        public OverlayControlContent()
        {
            Items = new List<OverlayControlItem>();
        }

        public List<OverlayControlItem> Items { get; private set; }

        /// <summary>
        /// Joins the one-item contents of a window into one content per button position, keeping
        /// the order in which the positions first appear.
        /// </summary>
        public static ICollection<OverlayControlContent> MergeContent(ICollection<OverlayControlContent> contents)
        {
            var merged = new List<OverlayControlContent>();
            foreach (var group in contents.SelectMany(c => c.Items).GroupBy(i => new { i.XOffset, i.YOffset, i.Width, i.Height }))
            {
                var content = new OverlayControlContent();
                content.Items.AddRange(group);
                merged.Add(content);
            }
            return merged;
        }
    }

    /// <summary>
    /// One flow on an overlay button. The position is relative to the window: a negative offset
    /// counts from its right or bottom edge.
    /// </summary>
    public class OverlayControlItem
    {
        public OverlayControlItem(string id, string name, bool automaticallyBackgroundRun, CALDADORHotkey hotkey, bool showIframe)
        {
            Id = id;
            Name = name;
            AutomaticallyBackgroundRun = automaticallyBackgroundRun;
            Hotkey = hotkey;
            ShowIframe = showIframe;
            XOffset = automaticallyBackgroundRun ? -300 : -180;
            Width = 22;
            Height = 22;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public bool AutomaticallyBackgroundRun { get; private set; }
        public CALDADORHotkey Hotkey { get; private set; }
        public bool ShowIframe { get; private set; }
        public CALDADORCustomIcon CustomIcon { get; set; }
        public bool EnableDrag { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>
    /// The follow-up flows waiting on one continue button of a window.
    /// </summary>
    public class ContinueControlContent
    {
        public ContinueControlContent()
        {
            Items = new List<ContinueControlItem>();
        }

        public List<ContinueControlItem> Items { get; private set; }
    }

    public class ContinueControlItem
    {
        public ContinueControlItem(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public bool EnableDrag { get; set; }
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
