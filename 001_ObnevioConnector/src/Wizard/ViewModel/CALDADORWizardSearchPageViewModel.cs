using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The search the action runs in the repository; tokens in it are filled in at run time.
    /// </summary>
    internal class CALDADORWizardSearchPageViewModel : WizardPageViewModel<SearchModel>
    {
        public CALDADORWizardSearchPageViewModel(SearchModel model)
            : this(model, null)
        {
        }

        public CALDADORWizardSearchPageViewModel(SearchModel model, IApplicationOptionProvider appOptionProvider)
            : base(model, "Search")
        {
        }

        public override bool CanMoveForward => Model.IsValid;
    }
}
