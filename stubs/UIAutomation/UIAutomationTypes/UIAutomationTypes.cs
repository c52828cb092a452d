// Stand-in for Windows UI Automation (UIAutomationTypes), for running under Mono: the identifiers the program compares
// (control types, properties, patterns, with UIA's ids and programmatic names), the enums it uses and the exception it
// catches. Only the types and members the program references.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UIAutomationClient")]

namespace System.Windows.Automation
{
    public class AutomationIdentifier
    {
        internal AutomationIdentifier(int id, string programmaticName)
        {
            Id = id;
            ProgrammaticName = programmaticName;
        }

        public int Id { get; }

        public string ProgrammaticName { get; }
    }

    public class AutomationProperty : AutomationIdentifier
    {
        internal AutomationProperty(int id, string programmaticName) : base(id, programmaticName) { }
    }

    public class AutomationPattern : AutomationIdentifier
    {
        private static readonly Dictionary<int, AutomationPattern> registered = new Dictionary<int, AutomationPattern>();

        internal AutomationPattern(int id, string programmaticName) : base(id, programmaticName)
        {
            lock (registered)
                registered[id] = this;
        }

        /// <summary>
        /// The pattern made with this id, null when there is none.
        /// </summary>
        public static AutomationPattern LookupById(int id)
        {
            lock (registered)
                return registered.TryGetValue(id, out AutomationPattern pattern) ? pattern : null;
        }
    }

    public class ControlType : AutomationIdentifier
    {
        private ControlType(int id, string name) : base(id, "ControlType." + name) { }

        public static readonly ControlType Button = new ControlType(50000, "Button");
        public static readonly ControlType CheckBox = new ControlType(50002, "CheckBox");
        public static readonly ControlType ComboBox = new ControlType(50003, "ComboBox");
        public static readonly ControlType Edit = new ControlType(50004, "Edit");
        public static readonly ControlType Hyperlink = new ControlType(50005, "Hyperlink");
        public static readonly ControlType Image = new ControlType(50006, "Image");
        public static readonly ControlType ListItem = new ControlType(50007, "ListItem");
        public static readonly ControlType List = new ControlType(50008, "List");
        public static readonly ControlType Menu = new ControlType(50009, "Menu");
        public static readonly ControlType MenuBar = new ControlType(50010, "MenuBar");
        public static readonly ControlType MenuItem = new ControlType(50011, "MenuItem");
        public static readonly ControlType ProgressBar = new ControlType(50012, "ProgressBar");
        public static readonly ControlType RadioButton = new ControlType(50013, "RadioButton");
        public static readonly ControlType ScrollBar = new ControlType(50014, "ScrollBar");
        public static readonly ControlType Slider = new ControlType(50015, "Slider");
        public static readonly ControlType Spinner = new ControlType(50016, "Spinner");
        public static readonly ControlType StatusBar = new ControlType(50017, "StatusBar");
        public static readonly ControlType Tab = new ControlType(50018, "Tab");
        public static readonly ControlType TabItem = new ControlType(50019, "TabItem");
        public static readonly ControlType Text = new ControlType(50020, "Text");
        public static readonly ControlType ToolBar = new ControlType(50021, "ToolBar");
        public static readonly ControlType ToolTip = new ControlType(50022, "ToolTip");
        public static readonly ControlType Tree = new ControlType(50023, "Tree");
        public static readonly ControlType Custom = new ControlType(50025, "Custom");
        public static readonly ControlType Group = new ControlType(50026, "Group");
        public static readonly ControlType Document = new ControlType(50030, "Document");
        public static readonly ControlType Window = new ControlType(50032, "Window");
        public static readonly ControlType Pane = new ControlType(50033, "Pane");
        public static readonly ControlType Header = new ControlType(50034, "Header");
        public static readonly ControlType HeaderItem = new ControlType(50035, "HeaderItem");
        public static readonly ControlType Table = new ControlType(50036, "Table");
        public static readonly ControlType Separator = new ControlType(50038, "Separator");
    }

    public static class AutomationElementIdentifiers
    {
        public static readonly AutomationProperty ControlTypeProperty = Property(30003, "ControlTypeProperty");
        public static readonly AutomationProperty NameProperty = Property(30005, "NameProperty");
        public static readonly AutomationProperty HasKeyboardFocusProperty = Property(30008, "HasKeyboardFocusProperty");
        public static readonly AutomationProperty IsKeyboardFocusableProperty = Property(30009, "IsKeyboardFocusableProperty");
        public static readonly AutomationProperty IsEnabledProperty = Property(30010, "IsEnabledProperty");
        public static readonly AutomationProperty HelpTextProperty = Property(30013, "HelpTextProperty");
        public static readonly AutomationProperty IsControlElementProperty = Property(30016, "IsControlElementProperty");
        public static readonly AutomationProperty IsContentElementProperty = Property(30017, "IsContentElementProperty");

        internal static AutomationProperty Property(int id, string name) => new AutomationProperty(id, "AutomationElementIdentifiers." + name);
    }

    public static class ValuePatternIdentifiers
    {
        public static readonly AutomationProperty ValueProperty = new AutomationProperty(30045, "ValuePatternIdentifiers.ValueProperty");
    }

    /// <summary>
    /// Thrown by every query on an element: this machine has no UI Automation, so no element is available.
    /// </summary>
    public class ElementNotAvailableException : SystemException
    {
        public ElementNotAvailableException() : base("The element is not available: there is no UI Automation on this machine.") { }
    }

    /// <summary>
    /// Lacks Running (0), which UI Automation's own enum has, so a state of 0 has no named member
    /// here.
    /// </summary>
    public enum WindowInteractionState
    {
        Closing = 1,
        ReadyForUserInteraction = 2,
        BlockedByModalWindow = 3,
        NotResponding = 4
    }

    /// <summary>
    /// Empty here, while UI Automation defines None, Single and Multiple.
    /// </summary>
    public enum SupportedTextSelection
    {
    }

    /// <summary>
    /// Has no Indeterminate (2), which UI Automation defines for three-state toggles.
    /// </summary>
    public enum ToggleState
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// Only two of UI Automation's scopes: Element (1), Children (2), Parent and Ancestors are
    /// absent, though Subtree keeps 7, the union of Element, Children and Descendants.
    /// </summary>
    [Flags]
    public enum TreeScope
    {
        Descendants = 4,
        Subtree = 7
    }
}

namespace System.Windows.Automation.Text
{
    /// <summary>
    /// Empty here, while UI Automation defines Start and End.
    /// </summary>
    public enum TextPatternRangeEndpoint
    {
    }

    /// <summary>
    /// Empty here, while UI Automation defines Character, Format, Word, Line, Paragraph, Page and
    /// Document.
    /// </summary>
    public enum TextUnit
    {
    }
}
