using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// Where new documents go: name, folder, template, volume, and the scanning mode.
    /// </summary>
    internal class LFCWizardScanningPageViewModel : WizardPageViewModel<ScanningModel>
    {
        public LFCWizardScanningPageViewModel(ScanningModel model)
            : base(model, "Scanning")
        {
        }

        public override bool CanMoveForward => Model.IsValid;

        /// <summary>
        /// Pages scanned into the open document keep its name, folder and volume.
        /// </summary>
        public bool ShowsDocument => Model.Flags != ScanFlags.ScanToOpenDoc;

        /// <summary>
        /// The repository's templates and volumes are read (signing in) when the page shows and
        /// asks for a volume.
        /// </summary>
        protected override void LoadCurrentPage()
        {
            base.LoadCurrentPage();
            if (ShowsDocument)
                Model.LoadRepository();
        }
    }
}
