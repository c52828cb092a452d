/*
 * Code-behind for the metadata page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class LFCWizardMetadataPageView : UserControl
    {
        public LFCWizardMetadataPageView()
        {
            InitializeComponent();
        }
    }
}
