using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The Web Access server and repository the action works through, and how it signs in.
    /// </summary>
    internal class CALDADORWizardWARepoPageViewModel : WizardPageViewModel<WARepositoryModel>
    {
        public CALDADORWizardWARepoPageViewModel(WARepositoryModel model)
            : base(model, "WARepo")
        {
        }

        public override bool CanMoveForward => !string.IsNullOrWhiteSpace(Model.Server) && !string.IsNullOrWhiteSpace(Model.Repository);
    }
}
