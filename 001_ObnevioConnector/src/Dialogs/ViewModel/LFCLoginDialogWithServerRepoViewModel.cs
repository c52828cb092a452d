using System.Security;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// A repository sign-in: on-premises server or cloud, and Windows, user name and password or
    /// directory-server authentication.
    /// </summary>
    internal class LFCLoginDialogWithServerRepoViewModel
    {
        public LFCRepositoryType RepositoryType { get; set; }

        public string LFServer { get; set; }

        public string Repository { get; set; }

        public bool UseSSL { get; set; }

        public LFCAuthType AuthenticationType { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Set by the dialog from what the user typed; never shown.
        /// </summary>
        public SecureString Password { get; set; }

        public string LFDSAddress { get; set; }

        public string LFDSRealm { get; set; }
    }
}
