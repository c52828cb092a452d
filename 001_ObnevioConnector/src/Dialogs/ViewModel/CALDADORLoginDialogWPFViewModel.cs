using System.Security;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// A user name and password for a web-access repository.
    /// </summary>
    internal class CALDADORLoginDialogWPFViewModel
    {
        public CALDADORLoginDialogWPFViewModel(string repository)
        {
            Repository = repository;
        }

        public string Repository { get; private set; }

        public string User { get; set; }

        /// <summary>
        /// Set by the dialog from what the user typed; never shown.
        /// </summary>
        public SecureString Password { get; set; }
    }
}
