/*
 * Supplies a PDF password by showing a modal password dialog on the flow's UI thread, owned by the
 * context window, and reports whether the user confirmed and whether the PDF should be deleted.
 */
using System;
using System.Windows.Forms;
using System.Security;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    internal class PDFPasswordPrompt : IPDFPasswordProvider
    {
        private String _fileName;
        private FlowContext _context;

        public PDFPasswordPrompt(String fileName, FlowContext context)
        {
            this._context = context;
            this._fileName = fileName;
        }

        public bool TryGetPassword(Boolean failed, out SecureString password, out bool deleteEntry)
        {
            // Locals carry the dialog's results out of the lambda, because C# does not allow out
            // parameters to be assigned inside one.
            SecureString pwd = null;
            bool deletePDF = false;

            bool ok = this._context.InvokeOnUIThread<bool>(() =>
            {
                using (CALDADORPdfPwdDialog dialog = new CALDADORPdfPwdDialog(failed))
                {
                    DialogResult result = dialog.ShowDialog(new Win32Window(_context.ContextWindow));
                    pwd = dialog.Pwd;
                    deletePDF = dialog.DeletePdf;
                    return result == DialogResult.OK;
                }
            },false);

            password = pwd;
            deleteEntry = deletePDF;
            return ok;
        }
    }
}
