/*
 * Code-behind for the search page view; it only loads its markup, nothing else.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardSearchPageView : UserControl
    {
        public CALDADORWizardSearchPageView()
        {
            InitializeComponent();
        }
    }
}
