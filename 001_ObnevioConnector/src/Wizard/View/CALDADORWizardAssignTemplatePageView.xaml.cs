/*
 * Code-behind for the template assigning page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardAssignTemplatePageView : UserControl
    {
        public CALDADORWizardAssignTemplatePageView()
        {
            InitializeComponent();
        }
    }
}
