/*
 * Code-behind for a repository page view; it only loads its markup.
 */
using System.Windows.Controls;

namespace Obnevio.Connector.Wizard.View
{
    internal partial class LFCWizardWLRepoPageView : UserControl
    {
        public LFCWizardWLRepoPageView()
        {
            InitializeComponent();
        }
    }
}
