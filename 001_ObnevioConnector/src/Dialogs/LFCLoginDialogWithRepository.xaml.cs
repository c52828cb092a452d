using System.Windows;
using Obnevio.Connector.Dialogs.ViewModel;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Asks how to sign in to a web-access repository (and, while ShowLFSInfo, its server); OK
    /// puts the authentication and password in the model and closes with true.
    /// </summary>
    internal partial class LFCLoginDialogWithRepository : Window
    {
        public LFCLoginDialogWithRepository(LFCLoginDialogWithRepositoryViewModel model)
        {
            InitializeComponent();
            Model = model;
            DataContext = model;
            rbWindows.IsChecked = model.AuthenticationType == LFCAuthType.Windows;
            rbUser.IsChecked = model.AuthenticationType != LFCAuthType.Windows;
        }

        public LFCLoginDialogWithRepositoryViewModel Model { get; private set; }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Model.AuthenticationType = rbWindows.IsChecked == true ? LFCAuthType.Windows : LFCAuthType.Password;
            Model.Password = passwordBox.SecurePassword;
            DialogResult = true;
        }
    }
}
