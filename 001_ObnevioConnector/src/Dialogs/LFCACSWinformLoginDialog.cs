using System.Windows.Forms;
using Obnevio.Connector.LocalResources;
using Obnevio.LoginWinFormsUserControl;
using Obnevio.SecurityTokenService;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Cloud sign-in: the account's user name and password go to the account service; OK closes
    /// the dialog only when it signed in, with AcsLoginData set.
    /// </summary>
    internal class LFCACSWinformLoginDialog : Form
    {
        private readonly TextBox _user = new TextBox { Width = 220 };
        private readonly TextBox _password = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly Label _description = new Label { Text = LFCDialogRes.loginDialog_lable_Description, AutoSize = true };

        /// <summary>
        /// With useCachedLogin the dialog names the account service signed in to before (cachedHost).
        /// </summary>
        public LFCACSWinformLoginDialog(bool useCachedLogin, string cachedHost)
        {
            Text = LFCDialogRes.acsLoginDialog_window_Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var ok = new Button { Text = LFCDialogRes.btnOK_Content, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = LFCDialogRes.btnCancel_Content, DialogResult = DialogResult.Cancel };
            // Two columns: labels sit at column 0, fields at column 1. The description spans both.
            var layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            layout.Controls.Add(_description, 0, 0);
            layout.SetColumnSpan(_description, 2);
            // Row 1 stays empty without useCachedLogin. With it, cachedHost is shown exactly as
            // passed.
            layout.Controls.Add(new Label { Text = useCachedLogin ? cachedHost : string.Empty, AutoSize = true }, 0, 1);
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

        public AcsLoginData AcsLoginData { get; private set; }

        /// <summary>
        /// OK keeps the dialog open until the sign-in returns data. On null, the description shows
        /// the retry text and the close is cancelled, so OK only ever comes back with AcsLoginData
        /// set. Any other result closes without a sign-in attempt.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK)
            {
                // The sign-in runs on the UI thread, so the dialog does not respond until it
                // returns.
                AcsLoginData = SignInService.SignInToAccount(_user.Text, _password.Text);
                if (AcsLoginData == null)
                {
                    _description.Text = LFCDialogRes.Error_Login_Retry;
                    e.Cancel = true;
                }
            }
            base.OnFormClosing(e);
        }
    }
}
