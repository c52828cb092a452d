using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Obnevio.Connector.Wizard.Model;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.ViewModel
{
    /// <summary>
    /// The keyboard shortcut and the overlay button that start the profile. A profile started
    /// from a command has neither.
    /// </summary>
    internal class CALDADORWizardButtonSettingsPageViewModel : WizardPageViewModel<ButtonPropertyModel>
    {
        private readonly ActionModel _actionModel;

        public CALDADORWizardButtonSettingsPageViewModel(ButtonPropertyModel model, HotkeyModel hotkey, ActionModel actionModel)
            : base(model, "ButtonSettings")
        {
            Hotkey = hotkey;
            _actionModel = actionModel;
            ChangeIconCommand = new WizardCommand(ChangeIcon, null);
        }

        public HotkeyModel Hotkey { get; private set; }

        /// <summary>
        /// Keys a shortcut may end with: letters, digits and function keys.
        /// </summary>
        public IEnumerable<Key> Keys { get; } = new[] { Key.None }
            .Concat(Enumerable.Range((int)Key.A, 26).Select(k => (Key)k))
            .Concat(Enumerable.Range((int)Key.D0, 10).Select(k => (Key)k))
            .Concat(Enumerable.Range((int)Key.F1, 12).Select(k => (Key)k))
            .ToList();

        public ICommand ChangeIconCommand { get; private set; }

        public override bool IsVisible => _actionModel.InformationSource != InfoSource.Command;

        private void ChangeIcon()
        {
            string file = BrowseFile();
            if (!string.IsNullOrEmpty(file))
            {
                Model.CustomIconFilePath = file;
            }
        }
    }
}
