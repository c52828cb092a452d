/*
 * Code-behind for the field assigning page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardAssignFieldPageView : UserControl
    {
        public CALDADORWizardAssignFieldPageView()
        {
            InitializeComponent();
        }
    }
}
