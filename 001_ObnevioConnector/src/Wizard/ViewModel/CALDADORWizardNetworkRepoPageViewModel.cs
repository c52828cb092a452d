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

        public override bool CanMoveForward => !string.IsNullOrWhiteSpace(Model.Server) && !string.IsNullOrWhiteSpace(Model.Repository);
    }
}
