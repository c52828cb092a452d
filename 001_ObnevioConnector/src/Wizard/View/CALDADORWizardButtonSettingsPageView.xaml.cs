/*
 * Code-behind for the button settings page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardButtonSettingsPageView : UserControl
    {
        public CALDADORWizardButtonSettingsPageView()
        {
            InitializeComponent();
        }
    }
}
