/*
 * Code-behind for the process-running page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardRunProcessPageView : UserControl
    {
        public CALDADORWizardRunProcessPageView()
        {
            InitializeComponent();
        }
    }
}
