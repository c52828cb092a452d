using System.Security;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// A web-access sign-in: the server and SSL (shown while ShowLFSInfo), and Windows or user
    /// name and password authentication.
    /// </summary>
    internal class LFCLoginDialogWithRepositoryViewModel
    {
        public LFCLoginDialogWithRepositoryViewModel(string repository)
        {
            Repository = repository;
        }

        public string Repository { get; private set; }

        public string Server { get; set; }

        public bool UseSSL { get; set; }

        public LFCAuthType AuthenticationType { get; set; }

        public string User { get; set; }

        /// <summary>
        /// Set by the dialog from what the user typed; never shown.
        /// </summary>
        public SecureString Password { get; set; }

        public bool ShowLFSInfo { get; set; } = true;
    }
}
