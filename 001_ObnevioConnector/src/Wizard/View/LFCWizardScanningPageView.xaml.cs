/*
 * Code-behind for the scanning page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class LFCWizardScanningPageView : UserControl
    {
        public LFCWizardScanningPageView()
        {
            InitializeComponent();
        }
    }
}
