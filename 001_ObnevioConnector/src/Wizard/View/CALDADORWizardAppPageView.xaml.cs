/*
 * Code-behind for a page view that only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardAppPageView : UserControl
    {
        public CALDADORWizardAppPageView()
        {
            InitializeComponent();
        }
    }
}
