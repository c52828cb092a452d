/*
 * Code-behind for the screenshot page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class CALDADORWizardScreenshotPageView : UserControl
    {
        public CALDADORWizardScreenshotPageView()
        {
            InitializeComponent();
        }
    }
}
