using System;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard
{
    /// <summary>
    /// One page of the wizard: its view model and the type of the view the host shows for it.
    /// </summary>
    public class WizardStep
    {
        public WizardStep(LFCWizardPageViewModelBase viewModel, Type viewType)
        {
            ViewModel = viewModel;
            ViewType = viewType;
        }

        public LFCWizardPageViewModelBase ViewModel { get; private set; }

        public Type ViewType { get; private set; }
    }
}
