using System.Windows.Input;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The field values new documents get.
    /// </summary>
    internal class LFCWizardMetadataPageViewModel : WizardPageViewModel<IMetadata>
    {
        public LFCWizardMetadataPageViewModel(IMetadata model)
            : base(model, "Metadata")
        {
            AddFieldCommand = new WizardCommand(() => Model.AddFieldMapping(), () => Model.CanAddRemoveFieldMapping);
            RemoveFieldCommand = new WizardCommand(() => Model.RemoveFieldMapping(), () => Model.CanAddRemoveFieldMapping && Model.HasSelectedFieldMapping);
        }

        public ICommand AddFieldCommand { get; private set; }

        public ICommand RemoveFieldCommand { get; private set; }

        public override bool CanMoveForward => Model.IsMetadataValid;
    }
}
