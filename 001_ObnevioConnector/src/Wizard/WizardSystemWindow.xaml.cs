using System;
using System.Windows;
using Obnevio.Connector.Models;
using Obnevio.Connector.Wizard.Model;

namespace Obnevio.Connector.Wizard
{
    /// <summary>
    /// The wizard window. New profile: <c>new WizardSystemWindow { Owner = w }.ShowDialog()</c>;
    /// edit: pass the loaded profile and its file. ShowDialog gives true once the profile is saved.
    /// An unknown profile structure throws from the constructor.
    /// </summary>
    internal partial class WizardSystemWindow : Window
    {
        private readonly WizardSystemViewModel _model;

        public WizardSystemWindow(CALDADORProfile profile = null, string profilePath = null)
        {
            InitializeComponent();
            ActionModel actionModel = new ActionModel();
            try
            {
                _model = new WizardSystemViewModel(actionModel, this, profile, profilePath);
            }
            catch
            {
                actionModel.Dispose();
                throw;
            }
            _model.Finished += (s, e) => DialogResult = true;
            DataContext = _model;
            Closed += (s, e) => _model.Dispose();
        }
    }
}
