using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// The configuration window: the loaded profiles, each shown by the first flow of its first
    /// application, and what the user may do with them. A change to profile files pauses the
    /// profile watchers and reloads the service's profiles.
    /// </summary>
    internal partial class ConfigurationWindow : Window
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ConfigurationWindow");

        private readonly MonitorService _service;

        public ConfigurationWindow(MonitorService service)
        {
            InitializeComponent();
            _service = service;
            Title = string.Format(CALDADORResourcesNoTranslation.str_CALDADOR_ProductName, LFCDialogRes.menuConfiguration_Header);
            // The list is read again after the handlers of a profile change, the reload among them, have run.
            _service.ProfileChanged += Service_ProfileChanged;
            Closed += (s, e) => _service.ProfileChanged -= Service_ProfileChanged;
            RefreshList();
        }

        private IntPtr Handle
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        private ProfileListItem Selected
        {
            get { return profileList.SelectedItem as ProfileListItem; }
        }

        private void Service_ProfileChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)RefreshList);
        }

        private void RefreshList()
        {
            profileList.ItemsSource = _service.Profiles.Where(p => p.ApplicationDefs.Count > 0).Select(p => new ProfileListItem(p)).ToList();
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            ProfileListItem item = Selected;
            bool valid = item != null && item.AppDef.Valid == CALDADORAppStatus.Valid;
            btnEdit.IsEnabled = valid;
            btnReset.IsEnabled = valid;
            btnDelete.IsEnabled = item != null;
            btnTurnOn.IsEnabled = valid && item.Profile.Disabled == true;
            btnTurnOff.IsEnabled = valid && item.Profile.Disabled != true;
        }

        /// <summary>
        /// Runs a change of profile files with the profile watchers stopped, then reloads the
        /// profiles, which turns the watchers on again. A failed change is shown to the user.
        /// </summary>
        private void ChangeProfiles(Action change)
        {
            _service.StopAllUsersProfileWatcher();
            _service.StopPersonalProfileWatcher();
            _service.StopAllCustomProfileWatcher();
            try
            {
                change();
            }
            catch (Exception ex)
            {
                log.Error("fail to change the profiles", ex);
                MessageBoxUtil.ShowException(Handle, ex);
            }
            _service.ReloadProfile();
            RefreshList();
        }

        /// <summary>
        /// Opens the wizard on a new profile when profile is null, else on the chosen personal
        /// profile; the wizard writes what the user finishes to the profile's file (a profile it
        /// can't map is refused by its constructor and shown).
        /// </summary>
        private void OpenWizard(CALDADORProfile profile)
        {
            ChangeProfiles(() => new WizardSystemWindow(profile, profile?.ApplicationDefs[0].Path) { Owner = this }.ShowDialog());
        }

        private void ProfileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtons();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            OpenWizard(null);
        }

        /// <summary>
        /// A shared profile is not the user's to change: its flow gets a hotkey of the user's own.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            ProfileListItem item = Selected;
            if (item == null) return;
            if (!item.Shared)
            {
                OpenWizard(item.Profile);
                return;
            }
            if (new AssignHotkeyWindow(item.Flow) { Owner = this }.ShowDialog() == true)
            {
                _service.ReloadProfile();
                RefreshList();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ProfileListItem item = Selected;
            if (item == null || !MessageBoxUtil.ShowYesOrNo(Handle, string.Format(LFCSR.GetString("STR_CONFIRM_DELETE_PROFILE"), item.Name))) return;
            ChangeProfiles(() =>
            {
                File.Delete(item.AppDef.Path);
                FlowSwitchUtil.Delete(item.Flow.Id);
            });
        }

        private void TurnOn_Click(object sender, RoutedEventArgs e)
        {
            ProfileListItem item = Selected;
            if (item != null) ChangeProfiles(() => FlowSwitchUtil.Switch(item.Profile, true));
        }

        private void TurnOff_Click(object sender, RoutedEventArgs e)
        {
            ProfileListItem item = Selected;
            if (item != null) ChangeProfiles(() => FlowSwitchUtil.Switch(item.Profile, false));
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            ProfileListItem item = Selected;
            if (item == null) return;
            _service.ResetButtonPositions(item.Profile);
            RefreshList();
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            if (new OptionsWindow(_service) { Owner = this }.ShowDialog() == true)
                RefreshList();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            OnlineHelpUtil.OpenHelp(OnlineHelpPage.MainWindow);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    /// <summary>
    /// A row of the configuration window: a profile shown by the first flow of its first
    /// application.
    /// </summary>
    internal class ProfileListItem
    {
        public ProfileListItem(CALDADORProfile profile)
        {
            Profile = profile;
            AppDef = profile.ApplicationDefs[0];
            Flow = AppDef.Flows.Count > 0 ? AppDef.Flows[0] : new CALDADORFlowDef();
        }

        public CALDADORProfile Profile { get; }

        public CALDADORAppDef AppDef { get; }

        public CALDADORFlowDef Flow { get; }

        /// <summary>
        /// True for a profile of the all-users or a custom folder.
        /// </summary>
        public bool Shared
        {
            get { return AppDef.Scope == CALDADORAppScope.AllUsers || AppDef.Scope == CALDADORAppScope.Custom; }
        }

        public string Name
        {
            get { return AppDef.Name ?? Flow.Name; }
        }

        public string Scope
        {
            get { return DescriptionUtil.GetDescription(typeof(CALDADORAppScope), AppDef.Scope.ToString()); }
        }

        /// <summary>
        /// A valid profile that is turned off shows so; any other its validity.
        /// </summary>
        public string Status
        {
            get
            {
                if (AppDef.Valid == CALDADORAppStatus.Valid && Profile.Disabled == true)
                    return LFCSR.GetString("ProfileStatus_Off");
                return DescriptionUtil.GetDescription(typeof(CALDADORAppStatus), AppDef.Valid.ToString());
            }
        }

        public string Hotkey
        {
            get { return KeyboardUtil.GetDisplayText(Flow.Hotkey); }
        }

        public bool AutoRun
        {
            get { return Flow.AutomaticallyBackgroundRun; }
        }
    }
}
