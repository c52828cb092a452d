using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The Web Link address and database the action opens.
    /// </summary>
    internal class LFCWizardWLRepoPageViewModel : WizardPageViewModel<WLRepositoryModel>
    {
        public LFCWizardWLRepoPageViewModel(WLRepositoryModel model)
            : base(model, "WLRepo")
        {
        }

        public override bool CanMoveForward => Model.IsValid;
    }
}
