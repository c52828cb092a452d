using System.Windows;
using Obnevio.Connector.Dialogs.ViewModel;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Asks where and how to sign in to a repository; OK puts the repository type, the
    /// authentication and the password in the model and closes with true.
    /// </summary>
    internal partial class LFCLoginDialogWithServerRepo : Window
    {
        public LFCLoginDialogWithServerRepo(LFCLoginDialogWithServerRepoViewModel model)
        {
            InitializeComponent();
            Model = model;
            DataContext = model;
            rbCloud.IsChecked = model.RepositoryType == LFCRepositoryType.Cloud;
            rbOnPremise.IsChecked = model.RepositoryType != LFCRepositoryType.Cloud;
            rbWindows.IsChecked = model.AuthenticationType == LFCAuthType.Windows;
            rbLFDS.IsChecked = model.AuthenticationType == LFCAuthType.LFDS;
            rbUser.IsChecked = model.AuthenticationType == LFCAuthType.Obnevio;
        }

        public LFCLoginDialogWithServerRepoViewModel Model { get; private set; }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Model.RepositoryType = rbCloud.IsChecked == true ? LFCRepositoryType.Cloud : LFCRepositoryType.OnPremise;
            Model.AuthenticationType = rbWindows.IsChecked == true ? LFCAuthType.Windows : rbLFDS.IsChecked == true ? LFCAuthType.LFDS : LFCAuthType.Obnevio;
            Model.Password = passwordBox.SecurePassword;
            DialogResult = true;
        }
    }
}
