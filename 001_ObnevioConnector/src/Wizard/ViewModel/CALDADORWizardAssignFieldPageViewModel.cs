using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The field values assigned: those of the template and individual fields.
    /// </summary>
    internal class CALDADORWizardAssignFieldPageViewModel : WizardPageViewModel<FieldAssigningModel>
    {
        public CALDADORWizardAssignFieldPageViewModel(FieldAssigningModel model, bool isMetadata)
            : base(model, "AssignField")
        {
        }
    }
}
