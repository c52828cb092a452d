/*
 * A Windows Forms dialog built in code that lists search hits in three columns under a count
 * label, with Yes and No buttons that close it with that result. The constructor only lays out the
 * controls; Initialize fills them and must run before the dialog is shown. Initialize clears the
 * list first, so it can be called again.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Service;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Lists the first hits of a search (name, template, path) with their total and asks whether
    /// to go on: Yes or No.
    /// </summary>
    internal class LFCSearchResultDlg : Form
    {
        private readonly ListView _list = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };
        private readonly Label _count = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 24 };

        public LFCSearchResultDlg()
        {
            Width = 560;
            Height = 360;
            StartPosition = FormStartPosition.CenterParent;
            _list.Columns.Add(LFCDialogRes.lbColumnHeader_Name, 160);
            _list.Columns.Add(LFCDialogRes.labelColTempName_Content, 120);
            _list.Columns.Add(LFCDialogRes.lbColumnHeader_Path, 250);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // The panel flows right to left, so No, added first, sits at the right edge and Yes to
            // its left.
            buttons.Controls.Add(new Button { Text = LFCDialogRes.btnNo_Content, DialogResult = DialogResult.No });
            buttons.Controls.Add(new Button { Text = LFCDialogRes.btnYes_Content, DialogResult = DialogResult.Yes });
            // Docking runs from the last-added control back to the first, so the top label and
            // bottom buttons take their strips first and the Fill list gets what remains.
            Controls.Add(_list);
            Controls.Add(_count);
            Controls.Add(buttons);
        }

        public void Initialize(List<SearchResultCollection> results, int total, ActionAfterSearch action)
        {
            Text = action == ActionAfterSearch.RunWorkflow ? LFCDialogRes.searchResult_RunWF_window_Title : LFCDialogRes.searchResult_window_Title;
            // The total can exceed the rows listed. Only a total of exactly 1 takes the singular
            // text, so 0 reads as plural.
            _count.Text = string.Format("{0} {1}", total, total == 1 ? LFCDialogRes.labelResultsSingle_Content : LFCDialogRes.labelResults_Content);
            _list.Items.Clear();
            foreach (SearchResultCollection result in results)
                _list.Items.Add(new ListViewItem(new[] { result.Name, result.Template, result.Path }));
        }
    }
}
