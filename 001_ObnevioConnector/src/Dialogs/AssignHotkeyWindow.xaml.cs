using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// Takes the key and modifiers the user presses as the user's own hotkey of a shared flow. OK
    /// (only for a valid hotkey) stores it and closes with true; the profiles must then be
    /// reloaded for it to work.
    /// </summary>
    internal partial class AssignHotkeyWindow : Window
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.AssignHotkeyWindow");

        private readonly CALDADORFlowDef _flow;
        private CALDADORHotkey _hotkey;

        public AssignHotkeyWindow(CALDADORFlowDef flow)
        {
            InitializeComponent();
            _flow = flow;
            tbFlowName.Text = flow.Name;
            txtHotkey.Text = KeyboardUtil.GetDisplayText(flow.Hotkey);
        }

        private void Hotkey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            // With Alt held, WPF reports the key as System and the pressed key as SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            _hotkey = new CALDADORHotkey { Key = key, Modifiers = Keyboard.Modifiers };
            txtHotkey.Text = KeyboardUtil.GetDisplayText(_hotkey);
            btnOK.IsEnabled = KeyboardUtil.IsValidHotkey(key, Keyboard.Modifiers);
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                KeyboardUtil.WriteHotkey(_flow.Id, _hotkey);
            }
            catch (Exception ex)
            {
                log.Error("fail to save the hotkey", ex);
                MessageBoxUtil.ShowException(new WindowInteropHelper(this).Handle, ex);
                return;
            }
            DialogResult = true;
        }
    }
}
