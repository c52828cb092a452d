using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The repository server the action connects to, and how it signs in.
    /// </summary>
    internal class CALDADORWizardNetworkRepoPageViewModel : WizardPageViewModel<NetworkRepositoryModel>
    {
        public CALDADORWizardNetworkRepoPageViewModel(NetworkRepositoryModel model, bool loginRequired)
            : base(model, "NetworkRepo")
        {
        }

        /// <summary>
        /// The server as typed, "name" or "name:port". Setting it raises no change, so the text
        /// being typed is not rewritten.
        /// </summary>
        public string Server
        {
            get
            {
                LfServerName server = Model.ServerName;
                if (server == null || string.IsNullOrEmpty(server.Name))
                    return string.Empty;
                return server.Port > 0 ? server.Name + ":" + server.Port : server.Name;
            }
            set
            {
                LfServerName server = new LfServerName();
                server.GetServerAndPort(value);
                Model.ServerName = server;
            }
        }

        public override bool CanMoveForward => !string.IsNullOrWhiteSpace(Model.ServerName?.Name) && !string.IsNullOrWhiteSpace(Model.Repository);

        protected override void LoadCurrentPage()
        {
            base.LoadCurrentPage();
            OnPropertyChanged(nameof(Server));
        }
    }
}
