using Obnevio.Connector.Service;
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

        public override bool CanMoveForward => Model.AssignTemplateValueMode != AssignTemplateMode.AssignNewTemplate || !string.IsNullOrWhiteSpace(Model.TemplateName);
    }
}
