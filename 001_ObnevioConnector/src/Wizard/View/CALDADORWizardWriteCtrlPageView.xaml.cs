using System.Windows.Controls;
using Obnevio.Connector.Wizard.ViewModel;
using Obnevio.Connector.WindowFinder;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardWriteCtrlPageView : UserControl
    {
        public CALDADORWizardWriteCtrlPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control dropped on takes the selected value, or commits the input.
        /// </summary>
        private void Finder_PropertiesCollected(object sender, PropertiesCollectedEventArgs e)
        {
            ((CALDADORWizardWriteCtrlPageViewModel)DataContext).PickControl(e.Info.RuntimeId, sender == mappingFinder);
        }
    }
}
