using System.Windows.Controls;
using Obnevio.Connector.Wizard.ViewModel;
using Obnevio.Connector.WindowFinder;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardReadCtrlPageView : UserControl
    {
        public CALDADORWizardReadCtrlPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The control dropped on is the one the selected token reads.
        /// </summary>
        private void Finder_PropertiesCollected(object sender, PropertiesCollectedEventArgs e)
        {
            ((CALDADORWizardReadCtrlPageViewModel)DataContext).PickControl(e.Info.RuntimeId);
        }
    }
}
