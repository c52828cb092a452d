/*
 * Code-behind for the app-running page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class LFCWizardRunAppPageView : UserControl
    {
        public LFCWizardRunAppPageView()
        {
            InitializeComponent();
        }
    }
}
