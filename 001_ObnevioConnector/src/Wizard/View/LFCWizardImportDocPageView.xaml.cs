/*
 * Code-behind for the document import page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class LFCWizardImportDocPageView : UserControl
    {
        public LFCWizardImportDocPageView()
        {
            InitializeComponent();
        }
    }
}
