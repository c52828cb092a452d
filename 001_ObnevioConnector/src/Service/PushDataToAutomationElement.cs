/*
 * Writes a string into a UI Automation element by trying pattern families in a fixed order: value,
 * toggle, selection, selection item, invoke, then keyboard typing. It uses the first family that
 * the caller's PushDataPattern flags allow and the element exposes, and returns once that family
 * has acted. If none applies, a PushDataException with the pattern-not-found code is thrown. The
 * window handle is used only on the keyboard path, to bring the window forward before typing.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Forms;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Puts a value into a UI Automation element through the first of the allowed patterns that the element has.
    /// </summary>
    internal static class PushDataToAutomationElement
    {
        private const uint MOUSEEVENTF_LEFTDOWN = 0x02, MOUSEEVENTF_LEFTUP = 0x04;

        public static void FillElement(AutomationElement element, string value, PushDataPattern pattern, int windowHandle)
        {
            // A disabled control is rejected before any pattern is tried.
            if (!element.Current.IsEnabled)
                throw new PushDataException(PushDataException.Error_Code_ControlNotEnabled_20071);
            // Null becomes empty, so SetValue, the name match and typing never receive null.
            value = value ?? string.Empty;

            ValuePattern valuePattern = Allowed(element, pattern, PushDataPattern.Value, ValuePattern.Pattern) as ValuePattern;
            // A read-only value pattern is passed over, so the same element can still be handled
            // by the toggle or later families.
            if (valuePattern != null && !valuePattern.Current.IsReadOnly)
            {
                valuePattern.SetValue(value);
                return;
            }
            // A toggle is also accepted when only the Value flag is set, so a check box targeted
            // as a value still works.
            TogglePattern togglePattern = (Allowed(element, pattern, PushDataPattern.Toggle, TogglePattern.Pattern)
                ?? Allowed(element, pattern, PushDataPattern.Value, TogglePattern.Pattern)) as TogglePattern;
            if (togglePattern != null)
            {
                bool on = IsOn(value);
                // The loop stops as soon as the state matches. Three tries cover a three-state
                // control, which may need more than one toggle to reach or leave On.
                for (int i = 0; i < 3 && (togglePattern.Current.ToggleState == ToggleState.On) != on; i++)
                    togglePattern.Toggle();
                return;
            }
            // The Toggle flag also admits a selection container.
            SelectionPattern selectionPattern = (Allowed(element, pattern, PushDataPattern.Selection, SelectionPattern.Pattern)
                ?? Allowed(element, pattern, PushDataPattern.Toggle, SelectionPattern.Pattern)) as SelectionPattern;
            if (selectionPattern != null)
            {
                // The value must equal a descendant's Name exactly. No match, or a match without
                // SelectionItemPattern, gives the invalid-value code.
                AutomationElement item = element.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.NameProperty, value));
                SelectionItemPattern itemPattern = item == null ? null : item.SafeGetPattern(SelectionItemPattern.Pattern) as SelectionItemPattern;
                if (itemPattern == null)
                    throw new PushDataException(PushDataException.Error_Code_InvalidValue_20072);
                itemPattern.Select();
                return;
            }
            SelectionItemPattern selectionItemPattern = Allowed(element, pattern, PushDataPattern.SelectionItem, SelectionItemPattern.Pattern) as SelectionItemPattern;
            if (selectionItemPattern != null)
            {
                // An off value removes the item only when it is selected, so an unselected item is
                // left alone.
                if (IsOn(value))
                    selectionItemPattern.Select();
                else if (selectionItemPattern.Current.IsSelected)
                    selectionItemPattern.RemoveFromSelection();
                return;
            }
            // Either the PushButton or the Invoke flag admits invoking, and the value is ignored
            // on this path.
            InvokePattern invokePattern = (Allowed(element, pattern, PushDataPattern.PushButton, InvokePattern.Pattern)
                ?? Allowed(element, pattern, PushDataPattern.Invoke, InvokePattern.Pattern)) as InvokePattern;
            if (invokePattern != null)
            {
                invokePattern.Invoke();
                return;
            }
            // Typing needs one of the keyboard flags or DoubleClick, and an element that can take
            // keyboard focus.
            if ((pattern & (PushDataPattern.Keyboard | PushDataPattern.KeyboardInput | PushDataPattern.KeyboardRawInput | PushDataPattern.DoubleClick)) != 0
                && element.Current.IsKeyboardFocusable)
            {
                // SendKeys types into whatever has focus, so the window is brought forward and the
                // element focused before anything is sent.
                WindowManageUtil.ForceForegroundWindow(new IntPtr(windowHandle));
                element.SetFocus();
                if ((pattern & PushDataPattern.DoubleClick) != 0)
                    DoubleClick(element);
                // Raw input takes the value as SendKeys notation; otherwise its special characters are typed as they are.
                SendKeys.SendWait((pattern & PushDataPattern.KeyboardRawInput) != 0 ? value : EscapeForSendKeys(value));
                return;
            }
            throw new PushDataException(PushDataException.Error_Code_PatternNotFound_20070);
        }

        private static object Allowed(AutomationElement element, PushDataPattern allowed, PushDataPattern wanted, AutomationPattern uiaPattern)
        {
            // Every bit of wanted must be in allowed. Otherwise null is returned, so the ?? chains
            // fall through to the next candidate.
            return (allowed & wanted) == wanted ? element.SafeGetPattern(uiaPattern) : null;
        }

        private static bool IsOn(string value)
        {
            bool on;
            // For example "1", "on", "ON" and "True" count as on, while "0", "yes" and "" count as
            // off.
            return value == "1" || string.Compare(value, "On", true) == 0 || (bool.TryParse(value, out on) && on);
        }

        /// <summary>
        /// A double click on the element selects its content, which the typed value then replaces.
        /// </summary>
        private static void DoubleClick(AutomationElement element)
        {
            // The clickable point is in screen coordinates, and the casts drop any fraction.
            Point point = element.GetClickablePoint();
            Methods.SetCursorPos((int)point.X, (int)point.Y);
            for (int i = 0; i < 2; i++)
            {
                Methods.mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, UIntPtr.Zero);
                Methods.mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, UIntPtr.Zero);
            }
            // The short pause lets the double click take effect before the value is typed.
            Thread.Sleep(100);
        }

        private static string EscapeForSendKeys(string value)
        {
            // Each SendKeys special character is wrapped in braces, so "a+b(1)" becomes
            // "a{+}b{(}1{)}".
            return System.Text.RegularExpressions.Regex.Replace(value, @"[+^%~(){}\[\]]", "{$0}");
        }
    }
}
