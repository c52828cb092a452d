using System.Security;
using System.Windows.Forms;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Asks for the user name and password a work signs in with.
    /// </summary>
    internal class LFCLoginPromptDialog : Form
    {
        private readonly TextBox _user = new TextBox { Width = 220 };
        private readonly TextBox _password = new TextBox { Width = 220, UseSystemPasswordChar = true };

        public LFCLoginPromptDialog(string repository, string userName, bool failed)
        {
            Text = LFCDialogRes.loginDialog_window_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            _user.Text = userName ?? string.Empty;
            var ok = new Button { Text = LFCDialogRes.btnOK_Content, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = LFCDialogRes.btnCancel_Content, DialogResult = DialogResult.Cancel };
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(new Label { Text = failed ? LFCDialogRes.Error_Login_Retry : LFCDialogRes.loginDialog_lable_Description, AutoSize = true }, 0, 0);
            layout.SetColumnSpan(layout.GetControlFromPosition(0, 0), 2);
            layout.Controls.Add(new Label { Text = repository, AutoSize = true }, 0, 1);
            layout.Controls.Add(new Label { Text = LFCDialogRes.lbName_Content, AutoSize = true }, 0, 2);
            layout.Controls.Add(_user, 1, 2);
            layout.Controls.Add(new Label { Text = LFCDialogRes.lablePassword_Content, AutoSize = true }, 0, 3);
            layout.Controls.Add(_password, 1, 3);
            layout.Controls.Add(ok, 0, 4);
            layout.Controls.Add(cancel, 1, 4);
            Controls.Add(layout);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string UserName => _user.Text;

        public SecureString Password => StringUtils.GetSecureString(_password.Text);
    }
}
