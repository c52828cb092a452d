using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The website the action opens; tokens in its address are filled in at run time.
    /// </summary>
    internal class LFCWizardWebAppPageViewModel : WizardPageViewModel<WebAppModel>
    {
        public LFCWizardWebAppPageViewModel(WebAppModel model)
            : base(model, "WebApp")
        {
        }

        public override bool CanMoveForward => Model.IsValid;

        /// <summary>
        /// The tokens are those of the pages before, so they are taken again each time the page
        /// shows, before the saved address is.
        /// </summary>
        protected override void LoadCurrentPage()
        {
            Model.RegisterTokens();
            base.LoadCurrentPage();
            Model.UpdateResultUrl();
        }
    }
}
