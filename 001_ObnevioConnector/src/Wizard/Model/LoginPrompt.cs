using System.Security;
using System.Windows;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Asks for the user name and password of a repository over a wizard page.
    /// </summary>
    internal static class LoginPrompt
    {
        /// <summary>
        /// False when the user cancels; user and password are then unchanged.
        /// </summary>
        public static bool Ask(Window owner, string repository, ref string user, ref SecureString password)
        {
            var loginModel = new CALDADORLoginDialogWPFViewModel(repository) { User = user };
            var dialog = new CALDADORLoginDialogWPF(loginModel) { Owner = owner };
            if (dialog.ShowDialog() != true)
                return false;
            user = dialog.Model.User;
            password = dialog.Model.Password;
            return true;
        }
    }
}
