using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// What happens to the template of the documents: kept, removed, or a new one assigned.
    /// </summary>
    internal class CALDADORWizardAssignTemplatePageViewModel : WizardPageViewModel<FieldAssigningModel>
    {
        public CALDADORWizardAssignTemplatePageViewModel(FieldAssigningModel model)
            : base(model, "AssignTemplate")
        {
        }

        public override bool CanMoveForward => Model.IsTemplateValid;

        /// <summary>
        /// The repository's templates and fields are read (signing in) when the page shows.
        /// </summary>
        protected override void LoadCurrentPage()
        {
            base.LoadCurrentPage();
            Model.LoadRepository();
        }
    }
}
