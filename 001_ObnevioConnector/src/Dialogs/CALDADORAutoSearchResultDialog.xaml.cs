using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Service.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Lists the hits of a background search; a double-click opens one, "All results" opens the
    /// search in the client. Either closes the dialog with true.
    /// </summary>
    internal partial class CALDADORAutoSearchResultDialog : Window
    {
        private readonly CALDADORAutoSearchResultDialogViewModel _model;

        public CALDADORAutoSearchResultDialog(CALDADORAutoSearchResultDialogViewModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;
        }

        private void ResultList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var doc = resultList.SelectedItem as SearchResultDoc;
            if (doc == null) return;
            _model.OpenEntry(doc);
            DialogResult = true;
        }

        private void AllResults_Click(object sender, RoutedEventArgs e)
        {
            _model.OpenAll();
            DialogResult = true;
        }
    }
}
