using System.Linq;
using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// Last page: what the profile does, for a last look before it is saved.
    /// </summary>
    internal class CALDADORWizardSummaryPageViewModel : WizardPageViewModel<ActionModel>
    {
        public CALDADORWizardSummaryPageViewModel(ActionModel model)
            : base(model, "Summary")
        {
        }

        public string ActionDescription => Model.SubtypeList?.FirstOrDefault(t => t.Value == Model.ActionType)?.Description;

        public string ApplicationName => Model.StartApplication.ProcessName;

        public override bool CanMoveForward => !string.IsNullOrWhiteSpace(Model.DefinitionName);

        protected override void LoadCurrentPage()
        {
            OnPropertyChanged(nameof(ActionDescription));
            OnPropertyChanged(nameof(ApplicationName));
        }
    }
}
