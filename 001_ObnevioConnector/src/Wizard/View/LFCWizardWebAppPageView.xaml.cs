/*
 * Code-behind for the web app page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class LFCWizardWebAppPageView : UserControl
    {
        public LFCWizardWebAppPageView()
        {
            InitializeComponent();
        }
    }
}
