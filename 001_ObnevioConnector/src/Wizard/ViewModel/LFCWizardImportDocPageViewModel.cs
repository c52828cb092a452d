using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// What an import takes (the source file or folder, unless a screenshot is imported) and where
    /// the new documents go: name, folder and volume.
    /// </summary>
    internal class LFCWizardImportDocPageViewModel : WizardPageViewModel<ImportDocStepModel>
    {
        public LFCWizardImportDocPageViewModel(ImportDocStepModel model)
            : base(model, "ImportDoc")
        {
        }

        public override bool CanMoveForward => Model.IsValid && Model.Document.IsValid;
    }
}
