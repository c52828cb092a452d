/*
 * Tracks the screenshot capture mode. It defaults to Browser when the start application is a
 * browser and FullScreen otherwise, and it re-applies that default whenever the start
 * application's browser flag changes.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    internal class ScreenshotOptionsModel : CALDADORNotifyPropertyChangedBase
    {
        public ScreenshotOptionsModel(IApplicationOptionProvider appProvider)
        {
            _appProvider = appProvider;
            _isLastAppBrowser = appProvider.StartApplication.IsBrowser;
            _mode = appProvider.StartApplication.IsBrowser ? ScreenshotCaptureMode.Browser : ScreenshotCaptureMode.FullScreen;
        }

        private ScreenshotCaptureMode _mode;
        private bool _isLastAppBrowser;
        private IApplicationOptionProvider _appProvider;

        public ScreenshotCaptureMode CaptureMode
        {
            get
            {
                // If the start application switched between browser and desktop since the last
                // read, any mode the user chose is discarded in favor of the new default. This
                // reset raises no PropertyChanged.
                if (_isLastAppBrowser != _appProvider.StartApplication.IsBrowser)
                {
                    _isLastAppBrowser = _appProvider.StartApplication.IsBrowser;
                    _mode = _appProvider.StartApplication.IsBrowser ? ScreenshotCaptureMode.Browser : ScreenshotCaptureMode.FullScreen;
                }
                return _mode;
            }
            set
            {
                if (_mode == value)
                    return;
                _mode = value;
                OnPropertyChanged(nameof(CaptureMode));
            }
        }
        public SourceApplicationModel StartApp => _appProvider.StartApplication;

        /// <summary>
        /// For a non-browser application, the two scrolling modes are rejected. A browser
        /// application accepts every mode.
        /// </summary>
        private bool IsCompatibleMode(bool isBrowser, ScreenshotCaptureMode mode)
        {
            if (!isBrowser)
            {
                return mode != ScreenshotCaptureMode.AutoScrolling && mode != ScreenshotCaptureMode.ScrollRegion;
            }

            return true;
        }
    }
}
