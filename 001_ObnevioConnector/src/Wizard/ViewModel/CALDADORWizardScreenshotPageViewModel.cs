using Obnevio.Connector.Models;
using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// How the screenshot is taken; the scrolling modes are for browsers only.
    /// </summary>
    internal class CALDADORWizardScreenshotPageViewModel : WizardPageViewModel<ScreenshotOptionsModel>
    {
        public CALDADORWizardScreenshotPageViewModel(ScreenshotOptionsModel model)
            : base(model, "Screenshot")
        {
        }

        public bool IsBrowser => Model.StartApp.IsBrowser;

        /// <summary>
        /// The model picks its default again when the application changed kind since.
        /// </summary>
        public ScreenshotCaptureMode CaptureMode
        {
            get { return Model.CaptureMode; }
            set
            {
                Model.CaptureMode = value;
                OnPropertyChanged(nameof(CaptureMode));
            }
        }

        protected override void LoadCurrentPage()
        {
            OnPropertyChanged(nameof(IsBrowser));
            OnPropertyChanged(nameof(CaptureMode));
        }
    }
}
