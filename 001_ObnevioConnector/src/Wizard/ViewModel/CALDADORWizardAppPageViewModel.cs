using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// First page: the profile's name, its action category and type, where its information comes
    /// from, and the run options.
    /// </summary>
    internal class CALDADORWizardAppPageViewModel : WizardPageViewModel<ActionModel>
    {
        public CALDADORWizardAppPageViewModel(ActionModel model)
            : base(model, "App")
        {
        }

        public override bool CanMoveForward => !string.IsNullOrWhiteSpace(Model.DefinitionName);
    }
}
