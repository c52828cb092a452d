/*
 * Fills the controls from the stored language, hotkey, overlay, log and custom-folder settings,
 * and keeps the starting language and log values for comparison on OK. Folder picking uses a
 * Windows Forms folder dialog owned by this WPF window. Custom folders are edited in an in-memory
 * collection and written, followed by a profile reload, only after an add or remove. OK writes the
 * language and log settings only when they differ from the starting values, saves both checkboxes
 * every time and passes them to the monitor service. Any exception is logged and shown, and the
 * window stays open.
 */
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Forms = System.Windows.Forms;

namespace Obnevio.Connector.Dialogs
{
    /// <summary>
    /// The options: display language (used from the next start), hotkeys only in the focused
    /// window, the overlay icon, the log folder and the custom profile folders. OK applies and
    /// keeps them and closes with true.
    /// </summary>
    internal partial class OptionsWindow : Window
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OptionsWindow");

        /// <summary>
        /// The display languages, each named by its STR_DISPLAYNAME_ text.
        /// </summary>
        private static readonly string[] Languages = { "ar-SA", "en-US", "es-CO", "fr-FR", "it-IT", "ko-KR", "pt-BR", "tr-TR", "vi-VN", "zh-CN", "zh-HK" };

        private readonly MonitorService _service;
        private readonly string _language;
        private readonly bool _logEnabled;
        private readonly string _logPath;
        private readonly ObservableCollection<CustomProfileLocation> _customFolders;
        private bool _customFoldersChanged;

        public OptionsWindow(MonitorService service)
        {
            InitializeComponent();
            _service = service;
            chkLog.Content = LFCSR.GetString("STR_OPTIONS_LOG");
            lbCustomFolders.Content = LFCSR.GetString("STR_OPTIONS_CUSTOM_PROFILE_FOLDERS");

            // Each item's key is the culture code, and its display text comes from a resource key
            // built from that code: zh-HK becomes STR_DISPLAYNAME_ZH_HK.
            cbLanguage.ItemsSource = Languages.Select(l => new KeyValuePair<string, string>(l, CALDADORResourcesNoTranslation.ResourceManager.GetString("STR_DISPLAYNAME_" + l.Replace('-', '_').ToUpperInvariant())));
            _language = LocalizationUtil.GetCurrentLanguageFromRegistryWithDefaultValue();
            cbLanguage.SelectedValue = _language;

            chkFocusOnly.IsChecked = Settings.Default.HotkeyWhenFocus;
            chkDisplayIcon.IsChecked = Settings.Default.ShowLFOverlayIcon;

            // Only the enabled flag and the path are kept. The level, size, backup and day values
            // are read and dropped.
            RegistryUtil.GetLog(out _logEnabled, out LogLevel level, out _logPath, out long maxSize, out int maxRollBackups, out int maxDay);
            chkLog.IsChecked = _logEnabled;
            txtLogPath.Text = _logPath;

            _customFolders = new ObservableCollection<CustomProfileLocation>(ProfileUtil.LoadCustomProfileSettings());
            lstCustomFolders.ItemsSource = _customFolders;
        }

        /// <summary>
        /// A folder the user picks; null when the user cancels.
        /// </summary>
        private string BrowseFolder(string selected)
        {
            using (var dialog = new Forms.FolderBrowserDialog { SelectedPath = selected })
            {
                // The WPF window's handle is wrapped so the folder dialog is modal to this window.
                return dialog.ShowDialog(new Win32Window(new WindowInteropHelper(this).Handle)) == Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        private void BrowseLog_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled browse returns null, so the path stays as it was.
            txtLogPath.Text = BrowseFolder(txtLogPath.Text) ?? txtLogPath.Text;
        }

        private void AddFolder_Click(object sender, RoutedEventArgs e)
        {
            string path = BrowseFolder(null);
            // Folders compare case-insensitively, so C:\Profiles and c:\profiles count as the same
            // folder. A duplicate or a cancel leaves the changed flag untouched.
            if (path == null || _customFolders.Any(f => string.Equals(f.Path, path, StringComparison.OrdinalIgnoreCase))) return;
            _customFolders.Add(new CustomProfileLocation { Path = path });
            _customFoldersChanged = true;
        }

        private void RemoveFolder_Click(object sender, RoutedEventArgs e)
        {
            var folder = lstCustomFolders.SelectedItem as CustomProfileLocation;
            if (folder == null) return;
            _customFolders.Remove(folder);
            _customFoldersChanged = true;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string language = cbLanguage.SelectedValue as string;
                if (language != null && language != _language)
                    LocalizationUtil.SetCurrentLanguageToRegistry(language);

                bool logEnabled = chkLog.IsChecked == true;
                // Both values are compared with those read at construction, so an unchanged log
                // setting is not written again.
                if (logEnabled != _logEnabled || txtLogPath.Text != _logPath)
                    RegistryUtil.SetLog(logEnabled, txtLogPath.Text);

                Settings.Default.HotkeyWhenFocus = chkFocusOnly.IsChecked == true;
                Settings.Default.ShowLFOverlayIcon = chkDisplayIcon.IsChecked == true;
                Settings.Default.Save();
                // The service gets the values just saved, so hotkey and overlay behaviour change
                // without a restart.
                _service.ToggleHotkeyMode(Settings.Default.HotkeyWhenFocus);
                _service.ToggleLFOverlayButtonMode(Settings.Default.ShowLFOverlayIcon);

                // The flag is set by any add or remove. Removing a folder and adding it back still
                // counts as a change.
                if (_customFoldersChanged)
                {
                    // The custom folders are read when the profiles are loaded.
                    ProfileUtil.SaveCustomProfilePaths(_customFolders.ToList());
                    _service.ReloadProfile();
                }
            }
            catch (Exception ex)
            {
                log.Error("fail to save the options", ex);
                MessageBoxUtil.ShowException(new WindowInteropHelper(this).Handle, ex);
                // Returning before DialogResult keeps the window open. Steps earlier in the try
                // may already have been applied.
                return;
            }
            DialogResult = true;
        }
    }
}
