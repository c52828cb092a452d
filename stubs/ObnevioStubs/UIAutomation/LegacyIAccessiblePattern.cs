// Stand-in for the UIA COM wrapper library (UIAComWrapper and its Interop.UIAutomationClient): the LegacyIAccessible
// pattern that .NET's managed UI Automation client lacks, and the interop namespace the Java providers import.
namespace UIAutomationClient { internal static class NamespaceMarker { } }

namespace System.Windows.Automation
{
    /// <summary>
    /// The MSAA (IAccessible) view of an element; UIA pattern id 10018.
    /// </summary>
    public sealed class LegacyIAccessiblePattern
    {
        /// <summary>
        /// Null where the UI Automation client has no such pattern registered; asking an element for it then finds
        /// nothing, so no instance is ever made.
        /// </summary>
        public static readonly AutomationPattern Pattern = AutomationPattern.LookupById(10018);

        private LegacyIAccessiblePattern() { }

        public LegacyIAccessiblePatternInformation Current => new LegacyIAccessiblePatternInformation();

        public struct LegacyIAccessiblePatternInformation
        {
            public string DefaultAction => string.Empty;
        }
    }
}
