/*
 * Code-behind for the network repository page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardNetworkRepoPageView : UserControl
    {
        public CALDADORWizardNetworkRepoPageView()
        {
            InitializeComponent();
        }
    }
}
