using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// A window the wizard reads from or writes to: how it is recognised (process, title or URL,
    /// class), how it is analysed, and, once picked and analysed, the analyst that maps points of
    /// the window to controls.
    /// </summary>
    public abstract class ApplicationModel : LFCNotifyPropertyChangedBase, ITokenValueProvider, IDisposable
    {
        protected IWindowAnalyst _analyst;
        protected AutomationElement _windowElement;
        protected LFCWindowAnalyseMode _windowAnalyseMode;
        protected ObservableCollection<WindowAnalyseModeEnumMember> _analyseModeList;

        private string _processName;
        private string _windowTitle;
        private string _windowClass;
        private string _url;
        private string _appPath;
        private string _arguments;
        private string _instructions;
        private bool _isBrowser;
        private bool _isDesktop;
        private bool _launchExternalApp;
        private bool _manuallySwitch;
        private CriteriaType _appCriteriaType;
        private LFCOCRParameters _ocrParameters;

        protected ApplicationModel()
        {
            _analyseModeList = new ObservableCollection<WindowAnalyseModeEnumMember>();
            foreach (LFCWindowAnalyseMode mode in new[] { LFCWindowAnalyseMode.JS, LFCWindowAnalyseMode.UIA, LFCWindowAnalyseMode.OCR })
            {
                _analyseModeList.Add(new WindowAnalyseModeEnumMember { Value = mode, Description = DescriptionUtil.GetDescription(typeof(LFCWindowAnalyseMode), mode.ToString()) });
            }
            _windowAnalyseMode = LFCWindowAnalyseMode.UIA;
            CustomizedAttributes = new List<LFCAttributeDef>();
        }

        /// <summary>
        /// Copies the settings and shares the picked window and its analyst.
        /// </summary>
        protected ApplicationModel(ApplicationModel copy)
        {
            _analyst = copy._analyst;
            _windowElement = copy._windowElement;
            _windowAnalyseMode = copy._windowAnalyseMode;
            _analyseModeList = new ObservableCollection<WindowAnalyseModeEnumMember>(copy._analyseModeList);
            _processName = copy._processName;
            _windowTitle = copy._windowTitle;
            _windowClass = copy._windowClass;
            _url = copy._url;
            _appPath = copy._appPath;
            _arguments = copy._arguments;
            _instructions = copy._instructions;
            _isBrowser = copy._isBrowser;
            _isDesktop = copy._isDesktop;
            _launchExternalApp = copy._launchExternalApp;
            _manuallySwitch = copy._manuallySwitch;
            _appCriteriaType = copy._appCriteriaType;
            _ocrParameters = copy._ocrParameters;
            FlowId = copy.FlowId;
            CustomizedAttributes = new List<LFCAttributeDef>(copy.CustomizedAttributes);
        }

        public string ProcessName
        {
            get { return _processName; }
            set { Set(ref _processName, value, nameof(ProcessName)); }
        }

        public string WindowTitle
        {
            get { return _windowTitle; }
            set { Set(ref _windowTitle, value, nameof(WindowTitle)); }
        }

        public string WindowClass
        {
            get { return _windowClass; }
            set { Set(ref _windowClass, value, nameof(WindowClass)); }
        }

        public string URL
        {
            get { return _url; }
            set { Set(ref _url, value, nameof(URL)); }
        }

        public string AppPath
        {
            get { return _appPath; }
            set { Set(ref _appPath, value, nameof(AppPath)); }
        }

        public string Arguments
        {
            get { return _arguments; }
            set { Set(ref _arguments, value, nameof(Arguments)); }
        }

        /// <summary>
        /// The text shown when the flow waits for the user to switch to this window.
        /// </summary>
        public string Instructions
        {
            get { return _instructions; }
            set { Set(ref _instructions, value, nameof(Instructions)); }
        }

        public bool IsBrowser
        {
            get { return _isBrowser; }
            set { Set(ref _isBrowser, value, nameof(IsBrowser)); }
        }

        public bool IsDesktop
        {
            get { return _isDesktop; }
            set { Set(ref _isDesktop, value, nameof(IsDesktop)); }
        }

        public bool LaunchExternalApp
        {
            get { return _launchExternalApp; }
            set { Set(ref _launchExternalApp, value, nameof(LaunchExternalApp)); }
        }

        public bool ManuallySwitch
        {
            get { return _manuallySwitch; }
            set { Set(ref _manuallySwitch, value, nameof(ManuallySwitch)); }
        }

        /// <summary>
        /// Specific keeps the title or URL as entered; Whole saves a pattern built from it.
        /// </summary>
        public CriteriaType AppCriteriaType
        {
            get { return _appCriteriaType; }
            set { Set(ref _appCriteriaType, value, nameof(AppCriteriaType)); }
        }

        public LFCWindowAnalyseMode WindowAnalyseMode
        {
            get { return _windowAnalyseMode; }
            set { Set(ref _windowAnalyseMode, value, nameof(WindowAnalyseMode)); }
        }

        public ObservableCollection<WindowAnalyseModeEnumMember> AnalyseModeList
        {
            get { return _analyseModeList; }
        }

        public string FlowId { get; set; }

        /// <summary>
        /// Attributes of a loaded switch step that no page edits; they are saved back unchanged.
        /// </summary>
        public List<LFCAttributeDef> CustomizedAttributes { get; }

        /// <summary>
        /// True once a window has been picked and analysed.
        /// </summary>
        public bool ApplicationSelected
        {
            get { return _windowElement != null && _analyst != null; }
        }

        public int AppWindowHandle
        {
            get { return _windowElement == null ? 0 : _windowElement.Current.NativeWindowHandle; }
        }

        /// <summary>
        /// The values of a loaded profile. The analyst is dropped, so the window has to be picked
        /// and analysed again before controls can be chosen.
        /// </summary>
        public void SetOldApplication(string processName, string windowTitle, string windowClass, string url, bool isBrowser, bool isDesktop)
        {
            SetValues(processName, windowTitle, windowClass, url, isBrowser, isDesktop);
        }

        /// <summary>
        /// The window picked with the window finder: its title and URL are taken whole (saved as
        /// patterns that match them literally) until edited. A browser is analysed through its
        /// page by default, another window through UI Automation.
        /// </summary>
        public void SetApplication(AutomationElement windowElement, string processName, string windowTitle, string windowClass, string url, bool isBrowser, bool isDesktop)
        {
            _windowElement = windowElement;
            SetValues(processName, windowTitle, windowClass, url, isBrowser, isDesktop);
            AppCriteriaType = CriteriaType.Whole;
            if (isBrowser && _windowAnalyseMode == LFCWindowAnalyseMode.UIA)
                WindowAnalyseMode = LFCWindowAnalyseMode.JS;
            else if (!isBrowser && _windowAnalyseMode == LFCWindowAnalyseMode.JS)
                WindowAnalyseMode = LFCWindowAnalyseMode.UIA;
        }

        /// <summary>
        /// Analyses the picked window in the background. A failure is shown over the owner and
        /// gives false; the previous analysis then stays.
        /// </summary>
        public async Task<bool> AnalyzeWindowElement(Window owner, CancellationToken cancellationToken)
        {
            if (_windowElement == null)
                return false;
            IntPtr ownerHandle = new WindowInteropHelper(owner).Handle;
            IntPtr handle = new IntPtr(_windowElement.Current.NativeWindowHandle);
            LFCWindowAnalyseMode mode = _windowAnalyseMode;
            string url = _isBrowser ? _url : null;
            object argument = mode == LFCWindowAnalyseMode.OCR ? GetOcrParameter(true) : null;
            WindowAnalyst analyst = new WindowAnalyst();
            try
            {
                await Task.Run(() => analyst.Prepare(handle, url, mode, argument), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                analyst.Dispose();
                return false;
            }
            catch (Exception ex)
            {
                analyst.Dispose();
                MessageBoxUtil.ShowException(ownerHandle, ex);
                return false;
            }
            if (_analyst != null)
                _analyst.ClearAll();
            _analyst = analyst;
            OnAnalyzeWindowComplete();
            return true;
        }

        public virtual void OnAnalyzeWindowComplete()
        {
            OnPropertyChanged(nameof(ApplicationSelected));
        }

        /// <summary>
        /// The instruction a flow shows while it waits for this window.
        /// </summary>
        public abstract string GetContinueInstruction();

        public LFCOCRParameters GetOcrParameter(bool useDefault)
        {
            return _ocrParameters ?? (useDefault ? LFCOCRParameters.OcrParameters : null);
        }

        public void SetOcrParameter(LFCOCRParameters parameters)
        {
            _ocrParameters = parameters;
        }

        /// <summary>
        /// The window title and URL of the picked window, as the window tokens give them.
        /// </summary>
        public bool TryGetTokenValue(string tokenName, out object tokenValue)
        {
            tokenValue = null;
            if (_windowElement == null)
                return false;
            if (tokenName == LoadWindowTokens.WindowTitleTokenName)
                tokenValue = _windowTitle;
            else if (tokenName == LoadWindowTokens.WindowUrlTokenName)
                tokenValue = _url;
            else
                return false;
            return true;
        }

        /// <summary>
        /// Drops the analyst's conflicting control paths.
        /// </summary>
        public void Reset()
        {
            if (_analyst != null)
                _analyst.ClearConflict();
        }

        public void Dispose()
        {
            if (_analyst != null)
                _analyst.ClearAll();
            _analyst = null;
        }

        private void SetValues(string processName, string windowTitle, string windowClass, string url, bool isBrowser, bool isDesktop)
        {
            ProcessName = processName;
            WindowTitle = windowTitle;
            WindowClass = windowClass;
            URL = url;
            IsBrowser = isBrowser;
            IsDesktop = isDesktop;
            OnPropertyChanged(nameof(ApplicationSelected));
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
