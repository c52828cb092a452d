// Stand-in for Windows UI Automation (UIAutomationClient), for running under Mono: this machine exposes no automation
// elements. FromHandle throws ElementNotAvailableException, the root element has no children, finds give null or
// nothing, no pattern is available and every query on an element throws ElementNotAvailableException. Only the types
// and members the program references, with the signatures of .NET's.
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;

namespace System.Windows.Automation
{
    public sealed class AutomationElement
    {
        public static readonly AutomationProperty NameProperty = AutomationElementIdentifiers.NameProperty;
        public static readonly AutomationProperty ControlTypeProperty = AutomationElementIdentifiers.ControlTypeProperty;
        public static readonly AutomationProperty RuntimeIdProperty = AutomationElementIdentifiers.Property(30000, "RuntimeIdProperty");
        public static readonly AutomationProperty AutomationIdProperty = AutomationElementIdentifiers.Property(30011, "AutomationIdProperty");
        public static readonly AutomationProperty IsValuePatternAvailableProperty = AutomationElementIdentifiers.Property(30043, "IsValuePatternAvailableProperty");
        public static readonly AutomationProperty IsWindowPatternAvailableProperty = AutomationElementIdentifiers.Property(30044, "IsWindowPatternAvailableProperty");

        private AutomationElement() { }

        /// <summary>
        /// The desktop: it has no children.
        /// </summary>
        public static AutomationElement RootElement { get; } = new AutomationElement();

        /// <summary>
        /// Throws for every handle, where .NET returns the window's element and throws only when
        /// the window is gone.
        /// </summary>
        public static AutomationElement FromHandle(IntPtr hwnd) => throw new ElementNotAvailableException();

        /// <summary>
        /// Equality is by reference here, where .NET compares two elements by their runtime ids;
        /// the private constructor means RootElement is the only instance, so the two ways agree.
        /// </summary>
        public static bool operator ==(AutomationElement left, AutomationElement right) => ReferenceEquals(left, right);

        public static bool operator !=(AutomationElement left, AutomationElement right) => !ReferenceEquals(left, right);

        public override bool Equals(object obj) => ReferenceEquals(this, obj);

        public override int GetHashCode() => base.GetHashCode();

        public AutomationElementInformation Current => throw new ElementNotAvailableException();

        public object GetCurrentPropertyValue(AutomationProperty property) => throw new ElementNotAvailableException();

        public object GetCurrentPropertyValue(AutomationProperty property, bool ignoreDefaultValue) => throw new ElementNotAvailableException();

        public int[] GetRuntimeId() => throw new ElementNotAvailableException();

        public Point GetClickablePoint() => throw new ElementNotAvailableException();

        public void SetFocus() => throw new ElementNotAvailableException();

        /// <summary>
        /// Empty for every element, where .NET lists what the element supports.
        /// </summary>
        public AutomationProperty[] GetSupportedProperties() => new AutomationProperty[0];

        public AutomationPattern[] GetSupportedPatterns() => new AutomationPattern[0];

        /// <summary>
        /// Always false with a null pattern object, as .NET answers for an element that lacks the
        /// pattern; .NET gives the pattern object when the element has it.
        /// </summary>
        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            patternObject = null;
            return false;
        }

        /// <summary>
        /// Null for any scope and condition, without the null-condition check that .NET makes.
        /// </summary>
        public AutomationElement FindFirst(TreeScope scope, Condition condition) => null;

        public struct AutomationElementInformation
        {
            public ControlType ControlType => throw new ElementNotAvailableException();
            public string Name => throw new ElementNotAvailableException();
            public string AutomationId => throw new ElementNotAvailableException();
            public string ClassName => throw new ElementNotAvailableException();
            public string FrameworkId => throw new ElementNotAvailableException();
            public int ProcessId => throw new ElementNotAvailableException();
            public int NativeWindowHandle => throw new ElementNotAvailableException();
            public Rect BoundingRectangle => throw new ElementNotAvailableException();
            public bool IsOffscreen => throw new ElementNotAvailableException();
            public bool IsEnabled => throw new ElementNotAvailableException();
            public bool IsKeyboardFocusable => throw new ElementNotAvailableException();
        }
    }

    public sealed class TreeWalker
    {
        public static readonly TreeWalker ControlViewWalker = new TreeWalker();

        private TreeWalker() { }

        /// <summary>
        /// Null even for a child's parent, where .NET returns the parent and gives null only above
        /// the root.
        /// </summary>
        public AutomationElement GetParent(AutomationElement element) => null;

        public AutomationElement GetFirstChild(AutomationElement element) => null;

        public AutomationElement GetNextSibling(AutomationElement element) => null;

        public AutomationElement GetPreviousSibling(AutomationElement element) => null;
    }

    public abstract class Condition
    {
        internal Condition() { }
    }

    public class PropertyCondition : Condition
    {
        /// <summary>
        /// Ignores both arguments, where .NET throws for a null property.
        /// </summary>
        public PropertyCondition(AutomationProperty property, object value) { }
    }

    public class AndCondition : Condition
    {
        public AndCondition(params Condition[] conditions) { }
    }

    public delegate IRawElementProviderSimple ClientSideProviderFactoryCallback(IntPtr hwnd, int idChild, int idObject);

    public struct ClientSideProviderDescription
    {
        public ClientSideProviderDescription(ClientSideProviderFactoryCallback clientSideProviderFactoryCallback, string className) { }
    }

    public static class ClientSettings
    {
        /// <summary>
        /// Nothing asks the providers: there are no elements to serve.
        /// </summary>
        public static void RegisterClientSideProviders(ClientSideProviderDescription[] clientSideProviderDescription) { }
    }

    // The patterns: no element has one, so none is ever made.

    public class InvokePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10000, "InvokePatternIdentifiers.Pattern");

        private InvokePattern() { }

        public void Invoke() => throw new ElementNotAvailableException();
    }

    public class SelectionPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10001, "SelectionPatternIdentifiers.Pattern");

        private SelectionPattern() { }

        public SelectionPatternInformation Current => throw new ElementNotAvailableException();

        public struct SelectionPatternInformation
        {
            public AutomationElement[] GetSelection() => throw new ElementNotAvailableException();
        }
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10002, "ValuePatternIdentifiers.Pattern");

        private ValuePattern() { }

        public void SetValue(string value) => throw new ElementNotAvailableException();

        public ValuePatternInformation Current => throw new ElementNotAvailableException();

        public struct ValuePatternInformation
        {
            public string Value => throw new ElementNotAvailableException();
            public bool IsReadOnly => throw new ElementNotAvailableException();
        }
    }

    public class WindowPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10009, "WindowPatternIdentifiers.Pattern");

        private WindowPattern() { }

        public WindowPatternInformation Current => throw new ElementNotAvailableException();

        public struct WindowPatternInformation
        {
            public WindowInteractionState WindowInteractionState => throw new ElementNotAvailableException();
        }
    }

    public class SelectionItemPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10010, "SelectionItemPatternIdentifiers.Pattern");
        public static readonly AutomationProperty IsSelectedProperty = new AutomationProperty(30079, "SelectionItemPatternIdentifiers.IsSelectedProperty");

        private SelectionItemPattern() { }

        public void Select() => throw new ElementNotAvailableException();

        public void RemoveFromSelection() => throw new ElementNotAvailableException();

        public SelectionItemPatternInformation Current => throw new ElementNotAvailableException();

        public struct SelectionItemPatternInformation
        {
            public bool IsSelected => throw new ElementNotAvailableException();
        }
    }

    public class TextPattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10014, "TextPatternIdentifiers.Pattern");

        private TextPattern() { }

        public TextPatternRange DocumentRange => throw new ElementNotAvailableException();
    }

    public class TogglePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern(10015, "TogglePatternIdentifiers.Pattern");

        private TogglePattern() { }

        public void Toggle() => throw new ElementNotAvailableException();

        public TogglePatternInformation Current => throw new ElementNotAvailableException();

        public struct TogglePatternInformation
        {
            public ToggleState ToggleState => throw new ElementNotAvailableException();
        }
    }
}

namespace System.Windows.Automation.Text
{
    public class TextPatternRange
    {
        private TextPatternRange() { }

        public string GetText(int maxLength) => throw new ElementNotAvailableException();
    }
}
