using System.Security;
using System.Windows.Forms;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Asks for the password of a PDF, or to delete the entry instead.
    /// </summary>
    internal class CALDADORPdfPwdDialog : Form
    {
        private readonly TextBox _password = new TextBox { Width = 240, UseSystemPasswordChar = true };
        private readonly CheckBox _delete = new CheckBox { AutoSize = true, Text = LFCDialogRes.btnDelete_Content };

        public CALDADORPdfPwdDialog(bool previousFailed)
        {
            // The title reuses the password label without its trailing colons, so both come from
            // one resource string.
            Text = LFCDialogRes.lablePassword_Content.TrimEnd(':');
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var ok = new Button { Text = LFCDialogRes.btnOK_Content, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = LFCDialogRes.btnCancel_Content, DialogResult = DialogResult.Cancel };
            var layout = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            // A refused password only tints the box; the dialog behaves the same otherwise.
            if (previousFailed)
                _password.BackColor = System.Drawing.Color.MistyRose;
            layout.Controls.Add(new Label { Text = LFCDialogRes.lablePassword_Content, AutoSize = true });
            layout.Controls.Add(_password);
            layout.Controls.Add(_delete);
            layout.Controls.Add(ok);
            layout.Controls.Add(cancel);
            Controls.Add(layout);
            // Enter presses OK and Esc presses Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Every read builds a new SecureString from the box text; reading it twice gives two
        /// separate copies.
        /// </summary>
        public SecureString Pwd => StringUtils.GetSecureString(_password.Text);

        public bool DeletePdf => _delete.Checked;
    }
}
