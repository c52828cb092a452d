using System.Windows;
using Obnevio.Connector.Dialogs.ViewModel;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Asks for the user name and password of a web-access repository; OK puts the password in
    /// the model and closes with true.
    /// </summary>
    internal partial class CALDADORLoginDialogWPF : Window
    {
        public CALDADORLoginDialogWPF(CALDADORLoginDialogWPFViewModel model)
        {
            InitializeComponent();
            Model = model;
            DataContext = model;
        }

        public CALDADORLoginDialogWPFViewModel Model { get; private set; }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Model.Password = passwordBox.SecurePassword;
            DialogResult = true;
        }
    }
}
