using System.Windows.Input;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The files imported, what happens to them afterwards, and the new document's name, folder
    /// and volume.
    /// </summary>
    internal class LFCWizardImportDocPageViewModel : WizardPageViewModel<ImportDocStepModel>
    {
        public LFCWizardImportDocPageViewModel(ImportDocStepModel model)
            : base(model, "ImportDoc")
        {
            BrowseCommand = new WizardCommand(Browse, () => Model.ImportsSourceFiles);
        }

        public ICommand BrowseCommand { get; private set; }

        public override bool CanMoveForward => Model.IsValid && Model.Document.IsValid;

        /// <summary>
        /// The document takes its saved values, and the repository's volumes are read (signing
        /// in), when the page shows.
        /// </summary>
        protected override void LoadCurrentPage()
        {
            InitializeFromStepHandler.Initialize(Model.Document);
            Model.Document.LoadRepository();
        }

        private void Browse()
        {
            string file = BrowseFile();
            if (!string.IsNullOrEmpty(file))
            {
                Model.SourceFilePath = file;
            }
        }
    }
}
