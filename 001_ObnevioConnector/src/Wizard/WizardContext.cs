using System.Windows;

namespace Obnevio.Connector.Wizard
{
    /// <summary>
    /// What the host hands to every page: the wizard window, owner of the dialogs the pages open.
    /// </summary>
    public class WizardContext
    {
        public Window Owner { get; set; }
    }
}
