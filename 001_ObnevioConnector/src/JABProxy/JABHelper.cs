/*
 * Wraps native JABAPI calls for a Java accessible context, which is identified by a VM id and a
 * context pointer, and turns their unmanaged results into managed strings and structures. It also
 * translates Java role and state strings into UI Automation control type ids and a flag set. Each
 * native wrapper allocates an unmanaged buffer, frees it in a finally block, logs any exception
 * and then reports failure through a false return. The role table and the state enum are lookup
 * data read by GetControlTypeFromRole and GetState, and HasState tests the flags that GetState
 * builds.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Automation;

namespace Obnevio.Connector.JABProxy
{
    internal class JABHelper
    {
        private static readonly Obnevio.Connector.Utils.LogWrapper log =
            Obnevio.Connector.Utils.LogWrapper.GetLogger("Svc.JABHelper");

        /// <summary>
        /// Keys are role names with spaces removed and are compared ignoring case, so a role
        /// reported as "Push Button" matches "pushbutton" once GetControlTypeFromRole strips its
        /// spaces; a role absent here falls back to the Custom id there.
        /// </summary>
        private static readonly Dictionary<string, int> RoleControlTypeMapping = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase) {
            {"alert", ControlType.Custom.Id},
            {"columnheader", ControlType.HeaderItem.Id},
            {"canvas", ControlType.Custom.Id},
            {"combobox", ControlType.ComboBox.Id},
            {"desktopicon", ControlType.Image.Id},
            {"htmlcontainer", ControlType.Document.Id},
            {"internalframe", ControlType.Pane.Id},//can be window if Role = window
            {"desktoppane", ControlType.Pane.Id},
            {"optionpane", ControlType.Pane.Id},
            {"window", ControlType.Window.Id},
            {"frame", ControlType.Pane.Id},//can be window if Role = window
            {"dialog", ControlType.Pane.Id},//can be window if Role = window
            {"colorchooser", ControlType.Pane.Id},
            {"directorypane", ControlType.Pane.Id},
            {"filechooser", ControlType.Pane.Id},//can be window if Role = window
	        {"filler" , ControlType.Custom.Id},
	        {"hyperlink" , ControlType.Hyperlink.Id},
	        {"icon" , ControlType.Image.Id},
	        {"label" , ControlType.Text.Id},
	        {"rootpane", ControlType.Pane.Id},
	        {"glasspane" , ControlType.Pane.Id},
	        {"layeredpane" , ControlType.Pane.Id},
            {"list" , ControlType.List.Id},
            {"listitem" , ControlType.ListItem.Id},
	        {"menubar" , ControlType.MenuBar.Id},
	        {"popupmenu" , ControlType.Menu.Id},
	        {"menu" , ControlType.Menu.Id},
	        {"menuitem" , ControlType.MenuItem.Id},
	        {"separator" , ControlType.Separator.Id},
	        {"pagetablist" , ControlType.Tab.Id},
	        {"pagetab" , ControlType.TabItem.Id},
	        {"panel" , ControlType.Pane.Id},
	        {"progressbar" , ControlType.ProgressBar.Id},
	        {"passwordtext" , ControlType.Text.Id},
	        {"pushbutton" , ControlType.Button.Id},
	        {"togglebutton" , ControlType.RadioButton.Id},
	        {"checkbox" , ControlType.CheckBox.Id},
	        {"radiobutton" , ControlType.RadioButton.Id},
	        {"rowheader" , ControlType.Header.Id},
	        {"scrollbar" , ControlType.ScrollBar.Id},
	        {"viewport" , ControlType.Pane.Id},
	        {"slider" , ControlType.Slider.Id},
	        {"splitpane" , ControlType.Pane.Id},
	        {"table" , ControlType.Table.Id},
	        {"text" , ControlType.Document.Id},
	        {"tree" , ControlType.Tree.Id},
	        {"toolbar" , ControlType.ToolBar.Id},
	        {"tooltip" , ControlType.ToolTip.Id},
	        {"awtcomponent" , ControlType.Custom.Id},
	        {"swingcomponent" , ControlType.Custom.Id},
	        {"unknown" , ControlType.Custom.Id},
	        {"statusbar" , ControlType.StatusBar.Id},
	        {"dateeditor" , ControlType.Custom.Id},
	        {"spinbox" , ControlType.Spinner.Id},
	        {"fontchooser" , ControlType.Custom.Id},
	        {"groupbox" , ControlType.Group.Id},
	        {"header" , ControlType.Header.Id},
	        {"footer" , ControlType.Custom.Id},
	        {"paragraph" , ControlType.Custom.Id},
	        {"ruler" , ControlType.Custom.Id},
	        {"editbar" , ControlType.Custom.Id},
	        {"progressmonitor" , ControlType.Custom.Id}
        };

        /// <summary>
        /// Each member is a distinct power of two so GetState can OR several parsed names together;
        /// names are matched ignoring case, so the capitalised Checked still matches a lowercase
        /// "checked" token.
        /// </summary>
        [Flags]
        public enum JABAccessibleState
        {
            none = 0,
            active = 1,
            pressed = 2,
            armed = 4,
            busy = 8,
            Checked = 16,
            editable = 32,
            expandable = 64,
            collapsed = 128,
            expanded = 256,
            enabled = 512,
            focusable = 1024,
            focused = 2048,
            iconified = 4096,
            modal = 8192,
            opaque = 16384,
            resizable = 32768,
            multiselectable = 65536,
            selectable = 131072,
            selected = 262144,
            showing = 524288,
            visible = 1048576,
            vertical = 2097152,
            horizontal = 4194304,
            singleline = 8388608,
            multiline = 16777216,
            transient = 33554432,
            managesDescendants = 67108864,
            indeterminate = 134217728,
            truncated = 268435456,
        }

        public static bool GetAccessibleContextInfo(int vmID, IntPtr ac, out AccessibleContextInfo aci)
        {
            // The out value is set first so it is defined even when an exception skips the
            // read-back below.
            aci = new AccessibleContextInfo();
            // The buffer is sized to the marshalled layout of the structure so the native call can
            // fill it in place.
            IntPtr pAciStructure = Marshal.AllocHGlobal(Marshal.SizeOf(aci));

            try
            {
                Marshal.StructureToPtr(aci, pAciStructure, true);

                bool ret = JABAPI.getAccessibleContextInfo(vmID, ac, pAciStructure);
                int error = Marshal.GetLastWin32Error();
                // The buffer is read back whatever the call returned, so on a false result aci
                // still holds the copied contents while the method reports failure.
                aci = (AccessibleContextInfo)Marshal.PtrToStructure(pAciStructure, typeof(AccessibleContextInfo));


                if (ret)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error("there is an error to get accessible context", e);
            }
            finally
            {
                // Freed on every path, including after an exception, so no unmanaged memory
                // outlives the call.
                if (pAciStructure != IntPtr.Zero)
                    Marshal.FreeHGlobal(pAciStructure);
            }

            return false;
        }

        public static bool GetAccessibleText(int vmID, IntPtr ac, out String text)
        {
            IntPtr items = Marshal.AllocHGlobal(Marshal.SizeOf(new AccessibleTextItemsInfo()));
            // Text is read piece by piece: each call asks for the items at startIndex, and the
            // next index is the length gathered so far. For example, if the call at index 0
            // returns Letter "H" and Sentence "Hi. ", four characters are appended and the next
            // call starts at 4; when the sentence does not begin with the letter, only the letter
            // is added and the index moves by one.
            int startIndex = 0;
            StringBuilder sb = new StringBuilder();
            try
            {
                while (true)
                {
                    if (JABAPI.getAccessibleTextItems(vmID, ac, items, startIndex))
                    {
                        AccessibleTextItemsInfo jati = (AccessibleTextItemsInfo)Marshal.PtrToStructure(items, typeof(AccessibleTextItemsInfo));
                        // An item with neither a letter nor a sentence marks the end of the text.
                        if (string.IsNullOrEmpty(jati.Letter) && string.IsNullOrEmpty(jati.Sentence))//get nothing
                        {
                            break;
                        }
                        if (jati.Sentence.StartsWith(jati.Letter))
                        {
                            sb.Append(jati.Sentence);
                        }
                        else
                        {
                            sb.Append(jati.Letter);
                        }
                        startIndex = sb.Length;
                    }
                    else
                    {
                        // A failed native call also ends the loop; if the very first call fails,
                        // the method still returns true with an empty string.
                        break;
                    }
                }
                // Only trailing newline characters are removed; carriage returns and spaces stay.
                text = sb.ToString().TrimEnd(new char[] { '\n' });
                return true;
            }
            catch (Exception e)
            {
                log.Error("there is an error to get accessible text", e);
            }
            finally
            {
                if (items != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(items);
                }
            }

            // Reached only after an exception, so the caller gets null and false.
            text = null;
            return false;
        }

        public static bool GetAccessibleValue(int vmId, IntPtr ac, out String value)
        {
            // 65534 bytes hold 32767 UTF-16 characters of two bytes each, which is the character
            // count passed to the native call below.
            int numBytes = 65534;
            IntPtr ptrData = Marshal.AllocHGlobal(numBytes);
            try
            {

                if (JABAPI.getCurrentAccessibleValueFromContext(vmId, ac, ptrData, 32767))
                {
                    // Reads up to the first null character in the buffer.
                    value = Marshal.PtrToStringUni(ptrData);

                    return true;
                }
            }
            catch (Exception e)
            {
                log.Error("error to get value from control", e);
            }
            finally
            {
                if (ptrData != IntPtr.Zero)
                    Marshal.FreeHGlobal(ptrData);

            }
            // Reached when the native call returns false or throws; value is then null.
            value = null;

            return false;


        }

        public static int GetControlTypeFromRole(string role)
        {
            // role must not be null, since Replace is called on it directly; only plain spaces are
            // removed, not tabs or other whitespace.
            string roleWithOutSpace = role.Replace(" ", "");
            log.Debug("GetControlTypeFromRole " + role);

            if (RoleControlTypeMapping.ContainsKey(roleWithOutSpace))
            {
                log.Debug("GetControlTypeFromRole returns " + RoleControlTypeMapping[roleWithOutSpace]);
                return RoleControlTypeMapping[roleWithOutSpace];
            }
            else
            {
                log.Debug("GetControlTypeFromRole not found, returning " + ControlType.Custom.Id);
                // Unknown roles are not treated as errors; they become the generic Custom control
                // type.
                return ControlType.Custom.Id;
            }
        }

        public static JABAccessibleState GetState(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                log.Debug("GetControlTypeFromRole returns JABAccessibleState.none");
                return JABAccessibleState.none;
            }

            // Both commas and spaces separate tokens, so "enabled,focusable" and "enabled
            // focusable" give the same flags; empty tokens from consecutive separators fail to
            // parse and are skipped.
            string[] states = str.Split(',', ' ');

            JABAccessibleState State = JABAccessibleState.none;

            foreach (string s in states)
            {
                JABAccessibleState State1;
                // Tokens that are not member names are ignored rather than failing the whole
                // parse.
                if (Enum.TryParse<JABAccessibleState>(s, true, out State1))
                    State = State | State1;
            }

            log.Debug("GetControlTypeFromRole returns " + State);

            return State;
        }

        public static bool HasState(JABAccessibleState state, JABAccessibleState state2)
        {
            // True only when every flag in state2 is set in state. With state = enabled|focused
            // (2560) and state2 = focused (2048), 2560 & 2048 is 2048, so the result is true; an
            // empty state2 (none) always yields true.
            return (state & state2) == state2;
        }

        public static bool SetTextContent(int vmID, IntPtr ac, String text)
        {
            // Passes the text straight to the native call and returns its result, with no buffer
            // or exception handling added here.
            return JABAPI.setTextContents(vmID, ac, text);
        }
    }

}
