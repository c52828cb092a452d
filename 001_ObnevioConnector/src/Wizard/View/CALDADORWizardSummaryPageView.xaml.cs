/*
 * Code-behind for the summary page view; it only loads its markup, nothing else.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardSummaryPageView : UserControl
    {
        public CALDADORWizardSummaryPageView()
        {
            InitializeComponent();
        }
    }
}
