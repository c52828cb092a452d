using System.Windows.Input;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The field values new documents get.
    /// </summary>
    internal class LFCWizardMetadataPageViewModel : WizardPageViewModel<ScanningModel>
    {
        public LFCWizardMetadataPageViewModel(ScanningModel model)
            : base(model, "Metadata")
        {
            AddFieldCommand = new WizardCommand(() => Model.AddFieldMapping(), () => Model.CanAddRemoveFieldMapping);
            RemoveFieldCommand = new WizardCommand(() => Model.RemoveFieldMapping(), () => Model.CanAddRemoveFieldMapping && Model.HasSelectedFieldMapping);
        }

        public ICommand AddFieldCommand { get; private set; }

        public ICommand RemoveFieldCommand { get; private set; }

        public override bool CanMoveForward => Model.IsMetadataValid;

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
