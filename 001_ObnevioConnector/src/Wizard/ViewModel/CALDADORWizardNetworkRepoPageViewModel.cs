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
        /// A cloud repository is reached through the cloud sign-in, without server or repository.
        /// </summary>
        public override bool CanMoveForward => Model.RepositoryType == LFCRepositoryType.Cloud
            || !string.IsNullOrWhiteSpace(Model.Server) && !string.IsNullOrWhiteSpace(Model.Repository);
    }
}
