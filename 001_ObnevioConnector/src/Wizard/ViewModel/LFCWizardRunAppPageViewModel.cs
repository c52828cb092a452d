using System.Windows.Input;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The program the action runs and its arguments.
    /// </summary>
    internal class LFCWizardRunAppPageViewModel : WizardPageViewModel<ExternalAppModel>
    {
        public LFCWizardRunAppPageViewModel(ExternalAppModel model)
            : base(model, "RunApp")
        {
            BrowseCommand = new WizardCommand(Browse, null);
        }

        public ICommand BrowseCommand { get; private set; }

        public override bool CanMoveForward => Model.IsValid;

        private void Browse()
        {
            string file = BrowseFile();
            if (!string.IsNullOrEmpty(file))
            {
                Model.AppPath = file;
            }
        }
    }
}
