using System;
using System.Windows.Forms;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// The report of a field assignment over several entries: opened on the first failure, it
    /// lists each failed entry, shows the progress in its title and the summary at the end. Its
    /// Cancel button asks the assignment to stop. Called from the flow's thread; the window lives
    /// on the UI thread.
    /// </summary>
    internal class AssigningFieldsErrorDialog
    {
        private readonly FlowContext _context;
        private Form _form;
        private ListBox _errors;
        private Label _summary;
        private Button _button;
        private int _failed;

        public AssigningFieldsErrorDialog(FlowContext context)
        {
            _context = context;
        }

        public bool IsCancel { get; private set; }

        public void OnInitialize()
        {
            _context.InvokeOnUIThread(() =>
            {
                _form = new Form { Text = LFCDialogRes.Title_AssignFields, Width = 520, Height = 320, StartPosition = FormStartPosition.CenterScreen };
                _errors = new ListBox { Dock = DockStyle.Fill, HorizontalScrollbar = true };
                _summary = new Label { Dock = DockStyle.Top, Height = 36 };
                _button = new Button { Text = LFCDialogRes.btnCancel_Content, Dock = DockStyle.Bottom };
                _button.Click += (sender, e) =>
                {
                    if (IsCancel || _summary.Text.Length > 0)
                        _form.Close();
                    IsCancel = true;
                };
                _form.Controls.Add(_errors);
                _form.Controls.Add(_summary);
                _form.Controls.Add(_button);
                _form.Show(_context.ContextWindow == IntPtr.Zero ? null : new Win32Window(_context.ContextWindow));
            });
        }

        /// <summary>
        /// A report without name and error is the summary call: its id is the number of failures.
        /// </summary>
        public void OnErrorOccur(ErrorReportArgs error)
        {
            if (error.Name == null && error.Error == null)
            {
                _failed = error.Id;
                return;
            }
            string text = error.Id > 0
                ? string.Format("{0} ({1}): {2} {3}", error.Name, error.Id, LFCDialogRes.ErrorMsg_AssignFieldsWithId, Message(error.Error))
                : string.Format("{0}: {1} {2}", error.Name, LFCDialogRes.ErrorMsg_AssignFields, Message(error.Error));
            _context.InvokeOnUIThread(() => _errors.Items.Add(text));
        }

        private static string Message(Exception e)
        {
            if (e == null)
                return string.Empty;
            CALDADORServiceException service = e as CALDADORServiceException;
            return service != null && service.Parameters != null ? e.Message + " " + string.Join(" ", service.Parameters) : e.Message;
        }

        public void SetTitle(int processed, int total)
        {
            _context.InvokeOnUIThread(() => _form.Text = string.Format("{0} ({1}/{2})", LFCDialogRes.Title_AssignFields, processed, total));
        }

        public void OnComplete(int total)
        {
            _context.InvokeOnUIThread(() =>
            {
                _form.Text = LFCDialogRes.Title_AssignFieldsProcessed;
                _summary.Text = string.Format("{0} ({1}/{2})", total > 1 ? LFCDialogRes.ErrMsg_Summary_AssignFields : LFCDialogRes.ErrMsg_Summary_AssignFields_Single, _failed, total);
                _button.Text = LFCDialogRes.btnClose_Content;
            });
        }
    }
}
