/*
 * Keeps a key and a set of modifier flags; the three Has* properties read and toggle single flags
 * by routing through Modifiers, so every change raises the notifications needed.
 */
using System.Windows.Input;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// The hotkey of an action: a key and the modifiers that the three Has* flags switch on and off.
    /// </summary>
    public class HotkeyModel : LFCNotifyPropertyChangedBase
    {
        private Key _key;
        private ModifierKeys _modifiers;

        public Key Key
        {
            get { return _key; }
            set
            {
                if (value == _key)
                    return;
                _key = value;
                OnPropertyChanged(nameof(Key));
            }
        }

        public ModifierKeys Modifiers
        {
            get { return _modifiers; }
            set
            {
                if (value == _modifiers)
                    return;
                _modifiers = value;
                // The Has* values are derived from _modifiers, so bound check boxes must be told
                // they changed too.
                OnPropertyChanged(nameof(Modifiers));
                OnPropertyChanged(nameof(HasAltKey));
                OnPropertyChanged(nameof(HasCtrlKey));
                OnPropertyChanged(nameof(HasShiftKey));
            }
        }

        public bool HasAltKey
        {
            get { return (_modifiers & ModifierKeys.Alt) != 0; }
            set { SetModifier(ModifierKeys.Alt, value); }
        }

        public bool HasCtrlKey
        {
            get { return (_modifiers & ModifierKeys.Control) != 0; }
            set { SetModifier(ModifierKeys.Control, value); }
        }

        public bool HasShiftKey
        {
            get { return (_modifiers & ModifierKeys.Shift) != 0; }
            set { SetModifier(ModifierKeys.Shift, value); }
        }

        private void SetModifier(ModifierKeys modifier, bool on)
        {
            // Example: Modifiers Control with HasShiftKey set to true gives Control|Shift; setting
            // it false clears only Shift. Setting a flag that is already in that state changes
            // nothing.
            Modifiers = on ? _modifiers | modifier : _modifiers & ~modifier;
        }
    }
}
