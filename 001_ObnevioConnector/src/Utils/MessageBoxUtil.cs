using System;
using System.Windows.Forms;
using Obnevio.Connector.LocalResources;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Message boxes over a window given by its handle (IntPtr.Zero: no owner).
    /// </summary>
    internal static class MessageBoxUtil
    {
        public static void ShowInformation(IntPtr owner, string message)
        {
            Show(owner, message, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// True when the user answers Yes.
        /// </summary>
        public static bool ShowYesOrNo(IntPtr owner, string message)
        {
            return Show(owner, message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static void ShowException(IntPtr owner, Exception ex)
        {
            Show(owner, ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private static DialogResult Show(IntPtr owner, string message, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner == IntPtr.Zero ? null : new Win32Window(owner), message, LFCDialogRes.notify_ToolTip, buttons, icon);
        }
    }
}
