/*
 * Holds the state of a wizard that defines one button action: the action category and type, where
 * information is read from, the button placement and hotkey, and the step model that makes up the
 * action. Property setters feed into one another. Picking a category selects its first type from a
 * category-to-types map, a type change resets the background and process options, and a source
 * change can switch the Pull type and clears the hotkey. InitializeWizardSteps either builds a
 * fresh page list or parses an existing profile's first flow back into these properties, throwing
 * when the step layout is not one it recognises. ToCALDADORAppDefs goes the other way and
 * assembles an app definition whose flow holds the system-token step, the read-control steps and
 * the action step model's output. Dispose closes the step models and the read-control model and
 * deletes any temporary custom icon file.
 */
using Obnevio.Connector.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;
using Obnevio.Connector.Wpf;
using Clipboard = System.Windows.Clipboard;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Step models and wizard view models receive this instance in their constructors, so they read
    /// and change its properties directly instead of working on a copy of the settings.
    /// </summary>
    public class ActionModel : CALDADORNotifyPropertyChangedBase, IApplicationOptionProvider, IDisposable
    {
        /// <summary>
        /// Passed as is to the import step models built for the plain ImportDoc and ImportToWA
        /// types, together with a true flag; the window-title pattern below is passed with a false
        /// flag when the import is wrapped in a screenshot step.
        /// </summary>
        private static readonly string DefaultFileName = "%(FileName)";
        private static readonly string DefaultFileNameForScreenshot = "%(WindowTitle)";

        #region Construction

        /// <summary>
        /// The order matters here. The category list and the type map must exist before
        /// ActionCategory is assigned, because that setter reads _typeMapping. _readCtrl and
        /// _hotkey must also exist by then, because the category setter can reach the
        /// InformationSource setter, which writes to _hotkey and reads _readCtrl through
        /// StartApplication.
        /// </summary>
        public ActionModel()
        {
            InitialCategoryList();
            InitialTypeMapping();
            // Types listed here make IsLFSRelatedAction false; every other action type counts as
            // related.
            _lfsNotRelatedActions = new List<CALDADORActionType>()
                {CALDADORActionType.OpenWebApp, CALDADORActionType.PullFromClient, CALDADORActionType.PullFromExternalSource, CALDADORActionType.RunApp};
            _buttonProperties = new ButtonPropertyModel(this);
            _steps = new List<StepModelBase>();
            _readCtrl = new ReadControlStepModel(this);
            _hotkey = new HotkeyModel();
            // Search maps to OpenClient, OpenWA and OpenWL in that order, so a new model starts
            // with ActionType OpenClient and HasSubType true.
            ActionCategory = CALDADORActionCategory.Search;
            InformationSource = InfoSource.OtherApp;
            // Assigned to the field directly, so no change notification is raised; the scope later
            // picks the profile folder in GenerateProfilePath and the Scope written by
            // ToCALDADORAppDef.
            _appScope = ApplicationScope.Personal;
        }

        #endregion Construction

        #region Fields and Properties

        #region Public Fields

        /// <summary>
        /// Raised with null event args at the end of the InformationSource setter, after the hotkey
        /// has already been cleared.
        /// </summary>
        public event EventHandler InformationSourceChanged;

        /// <summary>
        /// Written as both the app definition name and the flow name on save, and forms the second
        /// half of the generated profile file name.
        /// </summary>
        public string DefinitionName
        {
            get => _definitionName;
            set
            {
                if (value == _definitionName)
                {
                    return;
                }

                _definitionName = value;
                OnPropertyChanged(nameof(DefinitionName));
            }
        }

        /// <summary>
        /// A new type clears IsBackground and RunProcess, so options chosen for the previous type
        /// do not carry over, and then recomputes CanRunProcess. For the three screenshot types
        /// ShowGetInfoFromCommand is false, so the source is forced to OtherApp. For Pull types it
        /// is true, so this setter does not call back into the InformationSource setter, which
        /// itself assigns ActionType.
        /// </summary>
        public CALDADORActionType ActionType
        {
            get => _actionType;
            set
            {
                if (value == _actionType)
                {
                    return;
                }

                _actionType = value;
                IsBackground = false;
                // RunProcess is cleared before UpdateCanRunProcess runs, so a type that does not
                // allow a process cannot keep one switched on.
                RunProcess = false;
                UpdateCanRunProcess();
                if (!ShowGetInfoFromCommand)
                {
                    InformationSource = InfoSource.OtherApp;
                }

                // ShowInIframeOption and both ShowGetInfo flags are computed from _actionType, so
                // bindings to them are told to refresh along with ActionType.
                OnPropertyChanged(nameof(ActionType));
                OnPropertyChanged(nameof(ShowInIframeOption));
                OnPropertyChanged(nameof(ShowGetInfoFromOtherAppAndCommand));
                OnPropertyChanged(nameof(ShowGetInfoFromCommand));
            }
        }

        /// <summary>
        /// Filled once by InitialCategoryList and sorted by description text.
        /// </summary>
        public List<ActionCategoryEnumMember> ActionCategoryList
        {
            get => _actionCategoryList;
            set
            {
                if (value == _actionCategoryList)
                {
                    return;
                }

                _actionCategoryList = value;
                OnPropertyChanged(nameof(ActionCategoryList));
            }
        }

        /// <summary>
        /// No equality check here, so assigning the same category again still resets ActionType to
        /// that category's first type. Every category assigned must have at least one entry in its
        /// list, because the first entry is read unconditionally.
        /// </summary>
        public CALDADORActionCategory ActionCategory
        {
            get => _actionCategory;
            set
            {
                _actionCategory = value;
                if (_typeMapping.TryGetValue(value, out var subType))
                {
                    SubtypeList = subType;
                    // Example: choosing Scan makes ActionType OpenScanning, the first of its three
                    // listed types.
                    ActionType = subType[0].Value;
                    // OpenWebApp and RunApp each map to a single type. Pull maps to two, but it
                    // still shows no type choice, because under Pull the InformationSource setter
                    // picks the type.
                    HasSubType = value switch
                    {
                        CALDADORActionCategory.OpenWebApp => false,
                        CALDADORActionCategory.RunApp => false,
                        CALDADORActionCategory.Pull => false,
                        _ => true
                    };
                    // This runs after ActionType is set, and that setter may already have forced
                    // OtherApp for screenshot types. Only Pull keeps Command or the client, and
                    // TakeScreenshot always ends up with OtherApp.
                    if ((value != CALDADORActionCategory.Pull && InformationSource != InfoSource.OtherApp) || value == CALDADORActionCategory.TakeScreenshot)
                    {
                        //reset information source to other app if the current action doesn't support get from command or the client.
                        InformationSource = InfoSource.OtherApp;
                    }
                }

                // ShowGetInfoFromLFClient depends on _actionCategory, so it is refreshed here; the
                // type-dependent flags were already refreshed by the ActionType setter.
                OnPropertyChanged(nameof(ActionCategory));
                OnPropertyChanged(nameof(ShowGetInfoFromLFClient));
            }
        }

        /// <summary>
        /// Set by the ActionCategory setter; tells the view whether a separate type choice is
        /// offered for the current category.
        /// </summary>
        public bool HasSubType
        {
            get => _hasSubType;
            set
            {
                if (value == _hasSubType)
                {
                    return;
                }


                _hasSubType = value;
                OnPropertyChanged(nameof(HasSubType));
            }
        }

        /// <summary>
        /// Receives the list instance stored in _typeMapping itself, so a change to this list also
        /// changes the map entry.
        /// </summary>
        public List<ActionTypeEnumMember> SubtypeList
        {
            get => _subtypeList;
            set
            {
                if (value == _subtypeList)
                {
                    return;
                }

                _subtypeList = value;
                OnPropertyChanged(nameof(SubtypeList));
            }
        }

        /// <summary>
        /// Resolves the application the saved profile targets. Command and LFClient return the
        /// shared static models on ReadControlStepModel, and OtherApp returns the first configured
        /// source application. When no source application is configured, or the source is another
        /// value, a new empty model is returned on each call, so values set on it are not kept.
        /// </summary>
        public SourceApplicationModel StartApplication
        {
            get
            {
                if (_informationSource == InfoSource.Command)
                {
                    return ReadControlStepModel.CommandApplicationModel;
                }
                else if (_informationSource == InfoSource.LFClient)
                {
                    return ReadControlStepModel.LfClientApplicationModel;
                }
                else if (_informationSource == InfoSource.OtherApp)
                {
                    if (_readCtrl != null && _readCtrl.SourceApplications.Count > 0)
                    {
                        return _readCtrl.SourceApplications[0];
                    }
                    else
                    {
                        return new SourceApplicationModel();
                    }
                }
                else
                {
                    return new SourceApplicationModel();
                }
            }
        }

        /// <summary>
        /// ShowInIframeOption depends on this flag, so both notifications are raised.
        /// </summary>
        public bool IsBackground
        {
            get => _isBackground;
            set
            {
                if (_isBackground == value)
                {
                    return;
                }

                _isBackground = value;
                OnPropertyChanged(nameof(IsBackground));
                OnPropertyChanged(nameof(ShowInIframeOption));
            }
        }

        /// <summary>
        /// Forwards to the read-control model. ToCALDADORAppDef uses it to decide whether
        /// background running is saved.
        /// </summary>
        public bool HasOnlyOneApplication => _readCtrl.HasOnlyOneApplication;

        /// <summary>
        /// True only for the OpenWA type, with a source other than Command, and with background
        /// running on.
        /// </summary>
        public bool ShowInIframeOption => _actionType == CALDADORActionType.OpenWA && _informationSource != InfoSource.Command && _isBackground;

        /// <summary>
        /// Only the stored choice; ToCALDADORAppDef writes it as true only when IsBackground and
        /// ShowInIframeOption also hold.
        /// </summary>
        public bool ShowInIframe
        {
            get => _showInIframe;
            set
            {
                if (_showInIframe == value)
                {
                    return;
                }

                _showInIframe = value;
                OnPropertyChanged(nameof(ShowInIframe));
            }
        }

        /// <summary>
        /// False only for the three screenshot types, the same condition as ShowGetInfoFromCommand
        /// below.
        /// </summary>
        public bool ShowGetInfoFromOtherAppAndCommand => _actionType != CALDADORActionType.TakeScreenshotImportDoc && _actionType != CALDADORActionType.TakeScreenshotImportToWA && _actionType != CALDADORActionType.TakeScreenshotImportCurrentOpenDoc;

        /// <summary>
        /// Only Pull maps the client as the source (PullFromClient).
        /// </summary>
        public bool ShowGetInfoFromLFClient => _actionCategory == CALDADORActionCategory.Pull;

        /// <summary>
        /// The ActionType setter reads this to force OtherApp whenever a screenshot type is chosen.
        /// </summary>
        public bool ShowGetInfoFromCommand => _actionType != CALDADORActionType.TakeScreenshotImportDoc && _actionType != CALDADORActionType.TakeScreenshotImportToWA && _actionType != CALDADORActionType.TakeScreenshotImportCurrentOpenDoc;

        /// <summary>
        /// A change of source always clears the hotkey and raises InformationSourceChanged. Within
        /// the Pull category the source also selects the type: OtherApp or Command gives
        /// PullFromExternalSource, and LFClient gives PullFromClient. Assigning the same source
        /// again returns early and leaves the hotkey untouched.
        /// </summary>
        public InfoSource InformationSource
        {
            get => _informationSource;
            set
            {
                if (value == _informationSource)
                {
                    return;
                }

                _informationSource = value;
                if (_actionCategory == CALDADORActionCategory.Pull)
                {
                    if (value == InfoSource.OtherApp || value == InfoSource.Command)
                    {
                        // This goes through the ActionType setter, which also clears IsBackground
                        // and RunProcess and recomputes CanRunProcess.
                        ActionType = CALDADORActionType.PullFromExternalSource;
                    }
                    else if (value == InfoSource.LFClient)
                    {
                        ActionType = CALDADORActionType.PullFromClient;
                    }
                }

                // ShowInIframeOption reads _informationSource, so it is refreshed together with
                // InformationSource.
                OnPropertyChanged(nameof(InformationSource));
                OnPropertyChanged(nameof(ShowInIframeOption));

                // reset hotkey
                _hotkey.HasAltKey = false;
                _hotkey.HasCtrlKey = false;
                _hotkey.HasShiftKey = false;
                _hotkey.Key = Key.None;

                InformationSourceChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// Contains walks the small fixed list built in the constructor on each read.
        /// </summary>
        public bool IsLFSRelatedAction => !_lfsNotRelatedActions.Contains(_actionType);

        /// <summary>
        /// For PullFromClient the handle is looked up live among the running client windows each
        /// time it is read, and is 0 when none is found or the lookup fails; every other type takes
        /// the handle stored on StartApplication.
        /// </summary>
        public int AppWindowHandle
        {
            get
            {
                if (_actionType == CALDADORActionType.PullFromClient)
                    return FindLFClientWindow().ToInt32();
                else
                    return StartApplication.AppWindowHandle;
            }
        }

        /// <summary>
        /// Whether the process option could be selected for the current action type.
        /// </summary>
        public bool CanRunProcess
        {
            // Recomputed by UpdateCanRunProcess each time ActionType changes to a different value.
            get => _canRunProcess;
            set
            {
                if (_canRunProcess == value)
                {
                    return;
                }
                _canRunProcess = value;
                OnPropertyChanged(nameof(CanRunProcess));
            }
        }

        /// <summary>
        /// Setting to true turns off background run and iframe display.
        /// </summary>
        public bool RunProcess
        {
            get => _runProcess;
            set
            {
                if (_runProcess == value)
                {
                    return;
                }
                // The RunProcess notification is raised before IsBackground and ShowInIframe are
                // cleared. Setting it to false leaves those two flags as they are.
                _runProcess = value;
                OnPropertyChanged(nameof(RunProcess));
                if (_runProcess)
                {
                    IsBackground = false;
                    ShowInIframe = false;
                }
            }
        }

        #endregion Public Fields
        #region Private Fields

        /// <summary>
        /// One read-control model shared by the whole wizard; it is passed into most step models
        /// and into the read-control page view model, and its steps fill the read part of the saved
        /// flow.
        /// </summary>
        private readonly ReadControlStepModel _readCtrl;
        /// <summary>
        /// The four fixed wizard pages are created together by InitializeSteps and reused on every
        /// later call that builds a page list.
        /// </summary>
        private WizardStep _appStep;
        private WizardStep _buttonSettingsStep;
        private WizardStep _summaryStep;
        private WizardStep _readCtrlStep;
        /// <summary>
        /// Guards InitializeSteps so the fixed pages and their view models are created only once
        /// per model.
        /// </summary>
        private bool _wizardStepInitialized;
        /// <summary>
        /// Shared with the button settings page view model; its Key and Modifiers are copied into
        /// the flow hotkey on save.
        /// </summary>
        private readonly HotkeyModel _hotkey;
        /// <summary>
        /// Action step models whose pages sit between the read-control page and the button settings
        /// page. BuildSteps and InitializeWizardSteps both leave exactly one model in it.
        /// </summary>
        private List<StepModelBase> _steps;
        private CALDADORActionType _actionType;
        private CALDADORActionCategory _actionCategory;
        private bool _hasSubType;
        private List<ActionCategoryEnumMember> _actionCategoryList;
        private List<ActionTypeEnumMember> _subtypeList;
        private ApplicationScope _appScope;
        /// <summary>
        /// Maps each category to its ordered types. Order matters, because the first type of a list
        /// becomes the default when that category is chosen.
        /// </summary>
        private Dictionary<CALDADORActionCategory, List<ActionTypeEnumMember>> _typeMapping;
        private InfoSource _informationSource;
        private string _definitionName;
        private bool _isBackground;
        private bool _showInIframe;
        private List<CALDADORActionType> _lfsNotRelatedActions;
        private ButtonPropertyModel _buttonProperties;
        private bool _canRunProcess;
        private bool _runProcess;
        /// <summary>
        /// Id of the flow loaded from a profile, reused on save so an edited profile keeps its flow
        /// id unless a new id is requested.
        /// </summary>
        private string _loadedFlowId;
        /// <summary>
        /// Path returned by LoadCustomIcon while loading a profile; Dispose deletes this file.
        /// </summary>
        private string _tempCustomIconFile;

        #endregion Private Fields

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// With no profile this only returns the default page list. Otherwise it reads the first
        /// flow of the converted app definition and expects LoadSystemTokens at index 0. Index 1
        /// holds either LoadEntryTokensCurrentDoc for a pull from the client, or a run of
        /// ReadControl, OcrRegion or SwitchWorkingWindow steps followed by the action's first step.
        /// Any other layout throws an Exception with the localized unknown-structure message. Note
        /// that the flow's step list is reordered in place.
        /// </summary>
        public List<WizardStep> InitializeWizardSteps(CALDADORProfile profile = null)
        {
            if (profile == null)
            {
                return GetWizardSteps();
            }

            if (ProfileConverter.TryConvertAppDefs(profile.ApplicationDefs, out var appDef))
            {
                // Only the first flow is read; any further flows in the definition are ignored.
                CALDADORFlowDef flowDef = appDef.Flows[0];
                // At least two steps are required because index 1 is read below.
                if (flowDef.Steps.Count < 2)
                {
                    throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                }
                // Kept so ToCALDADORAppDef can write the same flow id back.
                _loadedFlowId = flowDef.Id;

                DefinitionName = appDef.Name;
                // When the app definition has no name, the flow name is used instead.
                if (string.IsNullOrEmpty(DefinitionName))
                {
                    DefinitionName = flowDef.Name;
                }
                // A process name of COMMAND marks a command source. In that case no source
                // application is added and no hotkey is read from the flow.
                if (appDef.ProcessName == "COMMAND")
                {
                    InformationSource = InfoSource.Command;
                }
                else
                {
                    // This test runs before a leading TakeScreenshot step is moved, so for such a
                    // flow Steps[1] is the step that followed it.
                    if (BuiltInConstant.Convert(flowDef.Steps[1].Type) == CALDADORBuiltInStep.LoadEntryTokensCurrentDoc)
                    {
                        InformationSource = InfoSource.LFClient;
                        _readCtrl.SourceApplications.Add(ReadControlStepModel.LfClientApplicationModel);
                    }
                    else
                    {
                        InformationSource = InfoSource.OtherApp;
                        // The application is rebuilt from the stored definition with Specific
                        // criteria, so a later save writes the URL or title back unchanged instead
                        // of passing it through RegularExpressionUtil. A stored URL marks a
                        // browser application; without one it is treated as a desktop window
                        // matched by title.
                        var application = new SourceApplicationModel();
                        application.ProcessName = appDef.ProcessName;
                        application.WindowClass = appDef.WindowClass;
                        application.AppCriteriaType = CriteriaType.Specific;
                        if (!string.IsNullOrEmpty(appDef.URL))
                        {
                            application.IsBrowser = true;
                            application.URL = appDef.URL;
                        }
                        else
                        {
                            application.IsDesktop = true;
                            application.WindowTitle = appDef.WindowTitle;
                        }

                        application.SetOldApplication(application.ProcessName, application.WindowTitle, application.WindowClass,
                            application.URL, application.IsBrowser, application.IsDesktop);
                        // PreferWeb selects JS analysis and anything else selects UIA, which
                        // mirrors how ToCALDADORAppDef writes PreferWeb from the JS mode.
                        application.WindowAnalyseMode = flowDef.PreferWeb ? CALDADORWindowAnalyseMode.JS : CALDADORWindowAnalyseMode.UIA;

                        if (flowDef.OcrParameters != null)
                        {
                            application.SetOcrParameter(flowDef.OcrParameters);
                        }

                        _readCtrl.SourceApplications.Add(application);
                    }

                    // Read after the source is set, because a change of source clears the hotkey.
                    if (flowDef.Hotkey != null)
                    {
                        // Key and Modifiers are copied separately; on save they are written back
                        // into a new CALDADORHotkey.
                        _hotkey.Key = flowDef.Hotkey.Key;
                        _hotkey.Modifiers = flowDef.Hotkey.Modifiers;
                    }
                }

                // The position stays at the default unless the stored offset differs from the
                // default offset, the overlay icon is hidden, dragging is enabled, or a custom
                // icon is stored. IsBackground here still holds the value from before the flow's
                // AutomaticallyBackgroundRun is applied further down.
                _buttonProperties.PositionType = PositionSetType.DefaultPos;
                if (!(_buttonProperties.GetWindowOffset(IsBackground) == appDef.WindowOffset
                    && appDef.ShowOverlayIcon && !appDef.EnableButtonDrag)
                    || appDef.CustomIcon != null)
                {
                    _buttonProperties.PositionType = PositionSetType.CustomizePos;
                    _buttonProperties.ShowOverlayIcon = appDef.ShowOverlayIcon;
                    _buttonProperties.EnableButtonDrag = appDef.EnableButtonDrag;

                    // Matches four comma-separated integers, of which the first two may be
                    // negative. Example: "-10,20,300,40" yields groups -10, 20, 300 and 40, which
                    // are passed to CalculatePercentage in that order.
                    var regStr = new Regex(@"([-]?\d+),([-]?\d+),(\d+),(\d+)");
                    if (appDef.WindowOffset != null && regStr.IsMatch(appDef.WindowOffset))
                    {
                        var groups = regStr.Match(appDef.WindowOffset);
                        _buttonProperties.CalculatePercentage(Convert.ToInt32(groups.Groups[1].Value),
                            Convert.ToInt32(groups.Groups[2].Value), Convert.ToInt32(groups.Groups[3].Value),
                            Convert.ToInt32(groups.Groups[4].Value));

                        // The custom icon is loaded only when the offset was parsed; the returned
                        // temporary file path is kept so Dispose can delete it.
                        _tempCustomIconFile = _buttonProperties.LoadCustomIcon(appDef.CustomIcon);
                    }
                }

                //Skip TakeScreenshot
                var type = BuiltInConstant.Convert(flowDef.Steps[0].Type);

                // Saved screenshot flows keep TakeScreenshot at the front. Here it is moved back
                // in front of ImportScreenshot so the rest of the parsing finds LoadSystemTokens
                // at index 0. Example: [TakeScreenshot, LoadSystemTokens, ReadControl,
                // ImportScreenshot] becomes [LoadSystemTokens, ReadControl, TakeScreenshot,
                // ImportScreenshot].
                if (type == CALDADORBuiltInStep.TakeScreenshot)
                {
                    CALDADORStepDef takeScreenshot = flowDef.Steps[0];
                    flowDef.Steps.Remove(takeScreenshot);
                    int screenshotIndex = -1;
                    for (var i = 0; i < flowDef.Steps.Count; i++)
                    {
                        if (BuiltInConstant.Convert(flowDef.Steps[i].Type) == CALDADORBuiltInStep.ImportScreenshot)
                        {
                            screenshotIndex = i;
                            break;
                        }
                    }
                    // A flow that starts with TakeScreenshot but has no ImportScreenshot step is
                    // rejected.
                    if (screenshotIndex == -1)
                    {
                        throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                    }
                    flowDef.Steps.Insert(screenshotIndex, takeScreenshot);
                    type = BuiltInConstant.Convert(flowDef.Steps[0].Type);
                }

                // After the reorder, every accepted flow must start with the system-token step
                // that ToCALDADORAppDef writes first.
                if (type != CALDADORBuiltInStep.LoadSystemTokens)
                {
                    throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                }

                var type1 = BuiltInConstant.Convert(flowDef.Steps[1].Type);
                CALDADORActionType actionType = CALDADORActionType.OpenClient;
                StepModelBase stepModel = null;
                // A pull from the client has no read steps, only LoadEntryTokensCurrentDoc at
                // index 1. In this branch the background, iframe and run-process values are not
                // read from the flow, and the read-control steps are not checked.
                if (type1 == CALDADORBuiltInStep.LoadEntryTokensCurrentDoc)
                {
                    // The category is set first because its setter replaces ActionType with the
                    // first Pull type, PullFromExternalSource; ActionType is then set back to
                    // PullFromClient. The Pull category keeps the LFClient source set earlier.
                    ActionCategory = CALDADORActionCategory.Pull;
                    ActionType = CALDADORActionType.PullFromClient;
                    // Everything after the first two steps belongs to the pull model. Example: a
                    // flow of 5 steps gives an array of 3, copied from indices 2 to 4.
                    var steps = new CALDADORStepDef[flowDef.Steps.Count - 2];
                    flowDef.Steps.CopyTo(2, steps, 0, steps.Length);
                    stepModel = new PullFromClientStepModel();
                    if (!stepModel.CheckLFCStepCompatibility(steps))
                    {
                        throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                    }
                }
                else
                {
                    // Skips the read steps that start at index 1; stepnum ends on the first step
                    // of another kind. Example: [LoadSystemTokens, ReadControl, ReadControl,
                    // OpenWAUrl, ...] leaves stepnum at 3.
                    var stepnum = 1;
                    while (stepnum < flowDef.Steps.Count
                        && BuiltInConstant.Convert(flowDef.Steps[stepnum].Type) is CALDADORBuiltInStep.ReadControl or CALDADORBuiltInStep.OcrRegion or CALDADORBuiltInStep.SwitchWorkingWindow)
                    {
                        stepnum++;
                    }

                    // If only read steps follow the system-token step, there is no action step to
                    // map and the profile is rejected.
                    if (stepnum >= flowDef.Steps.Count)
                    {
                        throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                    }

                    type1 = BuiltInConstant.Convert(flowDef.Steps[stepnum].Type);

                    // Maps the first action step's built-in type to an action type and a fresh
                    // step model. These pairs match the models that BuildSteps creates, so a
                    // change to one mapping needs the same change in the other.
                    if (type1 == CALDADORBuiltInStep.OpenLFClient)
                    {
                        actionType = CALDADORActionType.OpenClient;
                        stepModel = new OpenClientStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.OpenWAUrl)
                    {
                        actionType = CALDADORActionType.OpenWA;
                        stepModel = new OpenWAStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.OpenWLUrl)
                    {
                        actionType = CALDADORActionType.OpenWL;
                        stepModel = new OpenWLStepModel(_readCtrl);
                    }
                    else if (type1 == CALDADORBuiltInStep.ExecuteProgram)
                    {
                        actionType = CALDADORActionType.RunApp;
                        stepModel = new RunAppStepModel(_readCtrl);
                    }
                    else if (type1 == CALDADORBuiltInStep.OpenLFScanning)
                    {
                        actionType = CALDADORActionType.OpenScanning;
                        stepModel = new OpenScanningStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.OpenWAScanning)
                    {
                        actionType = CALDADORActionType.OpenWAScanning;
                        stepModel = new OpenWAScanningStepModel(_readCtrl);
                    }
                    else if (type1 == CALDADORBuiltInStep.OpenDocScanning)
                    {
                        actionType = CALDADORActionType.OpenDocScanning;
                        stepModel = new OpenDocScanningStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.ImportDoc)
                    {
                        actionType = CALDADORActionType.ImportDoc;
                        stepModel = new ImportDocStepModel(_readCtrl, DefaultFileName, true, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.ImportToWA)
                    {
                        actionType = CALDADORActionType.ImportToWA;
                        stepModel = new ImportToWAStepModel(_readCtrl, DefaultFileName, true, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.OpenWebApp)
                    {
                        actionType = CALDADORActionType.OpenWebApp;
                        stepModel = new OpenWebAppStepModel(_readCtrl);
                    }
                    else if (type1 == CALDADORBuiltInStep.AssignField)
                    {
                        actionType = CALDADORActionType.AssignFields;
                        stepModel = new AssignFieldsStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.AssignFieldThroughWA)
                    {
                        actionType = CALDADORActionType.AssignFieldsThroughWA;
                        stepModel = new AssignFieldsWAStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.AssignFieldCurrentDoc)
                    {
                        actionType = CALDADORActionType.AssignFieldsOfCurrentOpenDoc;
                        stepModel = new AssignFieldsOpenDocStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.ImportCurrentDoc)
                    {
                        actionType = CALDADORActionType.ImportCurrentOpenDoc;
                        stepModel = new ImportOpenDocStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.WriteControl)
                    {
                        // The decrement hands the step just before WriteControl to the pull model
                        // and removes it from the read steps. Example: with [LoadSystemTokens,
                        // ReadControl, WriteControl], stepnum goes from 2 to 1, there are no read
                        // steps, and the pull model checks [ReadControl, WriteControl].
                        actionType = CALDADORActionType.PullFromExternalSource;
                        var step = new PullFromExternalSourceStepModel(_readCtrl);
                        stepModel = step;
                        stepnum--;
                    }
                    else if (type1 == CALDADORBuiltInStep.TakeScreenshot)
                    {
                        // TakeScreenshot must be followed by ImportScreenshot, whose
                        // ScreenshotTakeAction attribute names the import kind. ImportCurrentDoc,
                        // ImportDoc and ImportToWA select the three screenshot types; any other
                        // value, or a missing attribute, rejects the profile.
                        if (stepnum >= flowDef.Steps.Count - 1)
                        {
                            throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                        }

                        CALDADORStepDef step = flowDef.Steps[stepnum + 1];
                        if (BuiltInConstant.Convert(step.Type) != CALDADORBuiltInStep.ImportScreenshot)
                        {
                            throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                        }

                        // Records whether the ScreenshotTakeAction attribute was found, so a step
                        // without it can be rejected after the loop.
                        bool flag = false;
                        foreach (CALDADORAttributeDef attributeDef in step.Attributes)
                        {
                            if (attributeDef.Name == BuiltInConstant.ScreenshotTakeAction)
                            {
                                CALDADORBuiltInStep type2 = BuiltInConstant.Convert(attributeDef.Value);
                                if (type2 == CALDADORBuiltInStep.ImportCurrentDoc)
                                {
                                    actionType = CALDADORActionType.TakeScreenshotImportCurrentOpenDoc;
                                    stepModel = new TakeScreenshotStepModel(this,
                                        new ImportOpenDocStepModel(_readCtrl, this));
                                }
                                else if (type2 == CALDADORBuiltInStep.ImportDoc)
                                {
                                    actionType = CALDADORActionType.TakeScreenshotImportDoc;
                                    stepModel = new TakeScreenshotStepModel(this,
                                        new ImportDocStepModel(_readCtrl, DefaultFileNameForScreenshot, false, this));
                                }
                                else if (type2 == CALDADORBuiltInStep.ImportToWA)
                                {
                                    actionType = CALDADORActionType.TakeScreenshotImportToWA;
                                    stepModel = new TakeScreenshotStepModel(this,
                                        new ImportToWAStepModel(_readCtrl, DefaultFileNameForScreenshot, false, this));
                                }
                                else
                                {
                                    throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                                }

                                flag = true;
                                break;
                            }
                        }

                        if (!flag)
                        {
                            throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                        }
                    }
                    else if (type1 == CALDADORBuiltInStep.StartWorkflowCurrentDoc)
                    {
                        actionType = CALDADORActionType.StartWorkflowOnCurrentOpenDoc;
                        stepModel = new StartWorkflowStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.StartWorkflowOnSearch)
                    {
                        actionType = CALDADORActionType.StartWorkflowOnSearchResults;
                        stepModel = new StartWorkflowOnSearchStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.StartBusinessProcessCurrentDoc)
                    {
                        actionType = CALDADORActionType.StartBusinessProcessOnCurrentOpenDoc;
                        stepModel = new StartBusinessProcessOnOpenDocStepModel(_readCtrl, this);
                    }
                    else if (type1 == CALDADORBuiltInStep.StartBusinessProcessOnSearch)
                    {
                        actionType = CALDADORActionType.StartBusinessProcessOnSearchResults;
                        stepModel = new StartBusinessProcessOnSearchStepModel(_readCtrl, this);
                    }
                    else
                    {
                        throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                    }

                    // Select the action category
                    InitialTypeMapping();
                    // Picks the first category whose type list contains the parsed type.
                    // ActionType is assigned again after ActionCategory because the category
                    // setter resets it to the category's first type. The call to
                    // InitialTypeMapping above returns at once, since the map was built in the
                    // constructor.
                    foreach (KeyValuePair<CALDADORActionCategory, List<ActionTypeEnumMember>> pair in _typeMapping)
                    {
                        if (pair.Value.Exists(r => r.Value == actionType))
                        {
                            ActionCategory = pair.Key;
                            ActionType = actionType;
                            break;
                        }
                    }

                    // Workflow and business-process types are restored with RunProcess on.
                    // RunProcess also clears IsBackground and ShowInIframe, but the next two
                    // assignments then take their values from the flow.
                    if (_actionType is CALDADORActionType.StartBusinessProcessOnCurrentOpenDoc or CALDADORActionType.StartBusinessProcessOnSearchResults or CALDADORActionType.StartWorkflowOnCurrentOpenDoc or CALDADORActionType.StartWorkflowOnSearchResults)
                    {
                        RunProcess = true;
                    }

                    IsBackground = flowDef.AutomaticallyBackgroundRun;
                    ShowInIframe = flowDef.ShowIframe;
                    // The read steps sit at indices 1 to stepnum - 1. Example: stepnum 3 gives 2
                    // steps, copied from indices 1 and 2, for the read-control model to check.
                    var readStepDef = new CALDADORStepDef[stepnum - 1];
                    flowDef.Steps.CopyTo(1, readStepDef, 0, readStepDef.Length);
                    if (!_readCtrl.CheckLFCStepCompatibility(readStepDef))
                    {
                        throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                    }

                    // The action's steps run from stepnum to the end. Example: 6 steps with
                    // stepnum 3 gives 3 steps for the step model to check.
                    var addtionalStepDef = new CALDADORStepDef[flowDef.Steps.Count - stepnum];
                    flowDef.Steps.CopyTo(stepnum, addtionalStepDef, 0, addtionalStepDef.Length);
                    if (!stepModel.CheckLFCStepCompatibility(addtionalStepDef))
                    {
                        throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
                    }
                }

                // The parsed model replaces the step list. GetWizardSteps is not used here because
                // its BuildSteps call would swap in a fresh default model and discard what was
                // just parsed.
                _steps.Clear();
                _steps.Add(stepModel);
                InitializeSteps();
                // Page order: application, read control, the action's own pages, button settings,
                // summary; this is the same order GetWizardSteps uses.
                var wizardSteps = new List<WizardStep>();
                wizardSteps.Add(_appStep);
                wizardSteps.Add(_readCtrlStep);
                foreach (StepModelBase model in _steps)
                {
                    wizardSteps.AddRange(model.GetWizardSteps());
                }

                wizardSteps.Add(_buttonSettingsStep);
                wizardSteps.Add(_summaryStep);
                return wizardSteps;
            }
            else
            {
                // Reached when ProfileConverter cannot convert the profile's application
                // definitions.
                throw new Exception(ResourceUtil.GetString("ERR_UNKNOWN_PROFILE_STRUCTURE"));
            }
        }

        /// <summary>
        /// Creates the four fixed pages once. Their view models receive this model, _readCtrl,
        /// _buttonProperties and _hotkey, so edits made on those pages change the shared state
        /// directly.
        /// </summary>
        public void InitializeSteps()
        {
            if (_wizardStepInitialized)
            {
                return;
            }

            var readCtrlViewModel = new CALDADORWizardReadCtrlPageViewModel(_readCtrl);
            _readCtrlStep = new WizardStep(readCtrlViewModel, typeof(CALDADORWizardReadCtrlPageView));

            CALDADORWizardAppPageViewModel appPageViewModel = new CALDADORWizardAppPageViewModel(this);
            _appStep = new WizardStep(appPageViewModel, typeof(CALDADORWizardAppPageView));
            _buttonSettingsStep = new WizardStep(new CALDADORWizardButtonSettingsPageViewModel(_buttonProperties, _hotkey, this), typeof(CALDADORWizardButtonSettingsPageView));
            _summaryStep = new WizardStep(new CALDADORWizardSummaryPageViewModel(this), typeof(CALDADORWizardSummaryPageView));
            _wizardStepInitialized = true;
        }

        /// <summary>
        /// Lazily creates the fixed pages, then rebuilds the action step model for the current
        /// ActionType. Each call closes and replaces the previous step model, so anything entered
        /// on the earlier action pages is not carried into the new list.
        /// </summary>
        public List<WizardStep> GetWizardSteps()
        {
            InitializeSteps();
            List<WizardStep> result = new List<WizardStep>();
            result.Add(_appStep);
            // Have to build steps here as some settings are defaulted in step constructor
            BuildSteps(_actionType);
            result.Add(_readCtrlStep);
            foreach (StepModelBase model in _steps)
            {
                result.AddRange(model.GetWizardSteps());
            }

            result.Add(_buttonSettingsStep);
            result.Add(_summaryStep);
            return result;
        }

        /// <summary>
        /// The flag forces a new flow id, stamped on every step, in place of the loaded id.
        /// </summary>
        public CALDADORAppDef[] ToCALDADORAppDefs(Boolean newFlowId = false)
        {
            return ProfileConverter.ConvertAppDef(ToCALDADORAppDef(newFlowId));
        }

        /// <summary>
        /// Generate the profile path for new generated profile by appllication process name and button name.
        /// </summary>
        /// <returns></returns>
        public string GetProfilePath()
        {
            // The file name is the start application's process name and the definition name joined
            // by " - ", for example "notepad - Lookup", made valid as an .xml name in the folder
            // for the current scope.
            return GenerateProfilePath(_appScope, StartApplication.ProcessName + " - " + _definitionName);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Builds the app definition with one flow whose steps are, in order: LoadSystemTokens,
        /// then the read steps (or a single LoadEntryTokensCurrentDoc for PullFromClient), then the
        /// action model's steps. A screenshot model's first step is placed at the very front.
        /// InitializeWizardSteps parses exactly this layout.
        /// </summary>
        private CALDADORAppDef ToCALDADORAppDef(bool newFlowId)
        {
            CALDADORAppDef appDef = new CALDADORAppDef();
            appDef.Name = _definitionName;
            appDef.ProcessName = StartApplication.ProcessName;
            appDef.WindowClass = StartApplication.WindowClass;
            // A command source has no overlay button, so the offset, drag and custom icon values
            // are left unset.
            if (_informationSource == InfoSource.Command)
            {
                appDef.ShowOverlayIcon = false;
            }
            else
            {
                appDef.ShowOverlayIcon = _buttonProperties.IsOverlayIconShown();
                appDef.WindowOffset = _buttonProperties.GetWindowOffset(IsBackground);
                appDef.EnableButtonDrag = _buttonProperties.IsDragEnabled();
                appDef.CustomIcon = _buttonProperties.GetCustomIcon();
            }

            // With Specific criteria the URL or title is stored verbatim; otherwise it is passed
            // through RegularExpressionUtil.RegURL or RegTitle before being stored.
            if (StartApplication.IsBrowser)
            {
                if (StartApplication.AppCriteriaType == CriteriaType.Specific)
                    appDef.URL = StartApplication.URL;
                else
                    appDef.URL = RegularExpressionUtil.RegURL(StartApplication.URL);
            }
            else
            {
                if (StartApplication.AppCriteriaType == CriteriaType.Specific)
                    appDef.WindowTitle = StartApplication.WindowTitle;
                else
                    appDef.WindowTitle = RegularExpressionUtil.RegTitle(StartApplication.WindowTitle);
            }

            // Scopes other than Personal and AllUsers are written as Unknown.
            switch (_appScope)
            {
                case ApplicationScope.Personal:
                    appDef.Scope = CALDADORAppScope.Personal;
                    break;
                case ApplicationScope.AllUsers:
                    appDef.Scope = CALDADORAppScope.AllUsers;
                    break;
                default:
                    appDef.Scope = CALDADORAppScope.Unknown;
                    break;
            }

            CALDADORFlowDef flowDef = new CALDADORFlowDef();
            // Reuses the loaded flow id so an edited profile keeps its identity; a new model gets
            // a fresh GUID.
            flowDef.Id = string.IsNullOrEmpty(_loadedFlowId) ? Guid.NewGuid().ToString() : _loadedFlowId;
            // The hotkey is always written, even when its Key is None, for example after a source
            // change cleared it.
            flowDef.Hotkey = new CALDADORHotkey
            {
                Key = _hotkey.Key,
                Modifiers = _hotkey.Modifiers
            };
            flowDef.Name = _definitionName;
            if (StartApplication.WindowAnalyseMode == CALDADORWindowAnalyseMode.JS)
            {
                flowDef.PreferWeb = true;
            }
            else
            {
                flowDef.PreferWeb = false;
            }
            // Background running is saved only when one application is configured; the iframe flag
            // needs background running, the user's choice and the option being available.
            flowDef.AutomaticallyBackgroundRun = IsBackground && HasOnlyOneApplication;
            flowDef.ShowIframe = IsBackground && ShowInIframe && ShowInIframeOption;

            //If Profile uses OCR method to recognize text on the screen,store parameters in an attribute.
            if (StartApplication.WindowAnalyseMode == CALDADORWindowAnalyseMode.OCR)
            {
                flowDef.OcrParameters = StartApplication.GetOcrParameter(true);
            }

            //Generate BuiltIn_LoadSystemTokens
            CALDADORStepDef loadSystemTokenStep = new CALDADORStepDef();
            loadSystemTokenStep.Type = BuiltInConstant.Convert(CALDADORBuiltInStep.LoadSystemTokens);
            loadSystemTokenStep.Elements.AddRange(LoadToken.GetElementDefs());
            flowDef.Steps.Add(loadSystemTokenStep);

            //Generate Read Control Steps

            CALDADORStepDef[] steps;
            // Pull from the client stores a bare LoadEntryTokensCurrentDoc step in place of read
            // steps, which is what the loader looks for at index 1. A null result from the
            // read-control model adds nothing.
            if (ActionType != CALDADORActionType.PullFromClient)
            {
                steps = _readCtrl.ToLFCStepDef();
                if (steps != null)
                {
                    flowDef.Steps.AddRange(steps);
                }
            }
            else
            {
                // Generate Read Control for Pull From Client: Load Entry Tokens Current Doc
                var loadEntryToken = new CALDADORStepDef();
                loadEntryToken.Type = BuiltInConstant.Convert(CALDADORBuiltInStep.LoadEntryTokensCurrentDoc);
                flowDef.Steps.Add(loadEntryToken);
            }

            //Generate TakeScreenshot and Additional Steps
            foreach (StepModelBase model in _steps)
            {
                steps = model.ToLFCStepDef();
                if (steps != null)
                {
                    // The screenshot model's first step goes to the front of the flow and the rest
                    // are appended. Example: its output [TakeScreenshot, ImportScreenshot] turns
                    // [LoadSystemTokens, ReadControl] into [TakeScreenshot, LoadSystemTokens,
                    // ReadControl, ImportScreenshot]; the loader moves the first step back.
                    if (model is not TakeScreenshotStepModel)
                    {
                        flowDef.Steps.AddRange(steps);
                    }
                    else
                    {
                        flowDef.Steps.Insert(0, steps[0]);
                        flowDef.Steps.AddRange(steps.Skip(1).ToArray());
                    }
                }
            }

            // Overrides the id chosen above. Without this flag, the steps' LoadedFlowId values are
            // left as the step models produced them.
            if (newFlowId)
            {
                flowDef.Id = Guid.NewGuid().ToString();
                foreach (var step in flowDef.Steps)
                {
                    // set the relates flow id to other steps
                    step.LoadedFlowId = flowDef.Id;
                }
            }

            appDef.Flows.Add(flowDef);
            return appDef;
        }

        /// <summary>
        /// Calls Reset on every action step model and then on the read-control model.
        /// </summary>
        public void ClearConflict()
        {
            foreach (StepModelBase stepModel in _steps)
            {
                stepModel.Reset();
            }

            _readCtrl.Reset();
        }

        /// <summary>
        /// Closes every action step model and then the read-control model; a temporary icon file
        /// made while loading a profile is deleted last.
        /// </summary>
        public void Dispose()
        {
            foreach (StepModelBase stepModel in _steps)
            {
                stepModel.Close();
            }

            _readCtrl.Close();

            if (!string.IsNullOrEmpty(_tempCustomIconFile))
            {
                FileUtils.SafeDeleteFile(_tempCustomIconFile);
            }
        }

        /// <summary>
        /// Closes the current step models before clearing the list, then adds exactly one model for
        /// the given type. Screenshot types wrap an import model built with the window-title file
        /// name and a false flag, while plain imports use the file-name pattern and true. A type
        /// with no case throws InvalidOperationException.
        /// </summary>
        private void BuildSteps(CALDADORActionType type)
        {
            foreach (StepModelBase stepModel in _steps)
            {
                stepModel.Close();
            }

            _steps.Clear();

            switch (type)
            {
                case CALDADORActionType.OpenClient:
                    _steps.Add(new OpenClientStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.OpenWA:
                    _steps.Add(new OpenWAStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.OpenWL:
                    _steps.Add(new OpenWLStepModel(_readCtrl));
                    break;

                case CALDADORActionType.RunApp:
                    _steps.Add(new RunAppStepModel(_readCtrl));
                    break;

                case CALDADORActionType.OpenScanning:
                    _steps.Add(new OpenScanningStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.OpenWAScanning:
                    _steps.Add(new OpenWAScanningStepModel(_readCtrl));
                    break;

                case CALDADORActionType.OpenDocScanning:
                    _steps.Add(new OpenDocScanningStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.ImportDoc:
                    _steps.Add(new ImportDocStepModel(_readCtrl, DefaultFileName, true, this));
                    break;

                case CALDADORActionType.ImportToWA:
                    _steps.Add(new ImportToWAStepModel(_readCtrl, DefaultFileName, true, this));
                    break;

                case CALDADORActionType.OpenWebApp:
                    _steps.Add(new OpenWebAppStepModel(_readCtrl));
                    break;

                case CALDADORActionType.AssignFields:
                    _steps.Add(new AssignFieldsStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.AssignFieldsThroughWA:
                    _steps.Add(new AssignFieldsWAStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.AssignFieldsOfCurrentOpenDoc:
                    _steps.Add(new AssignFieldsOpenDocStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.ImportCurrentOpenDoc:
                    _steps.Add(new ImportOpenDocStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.PullFromClient:
                    var stepForPullFromClient = new PullFromClientStepModel();
                    _steps.Add(stepForPullFromClient);
                    break;

                case CALDADORActionType.PullFromExternalSource:
                    var stepForPullFromExtern = new PullFromExternalSourceStepModel(_readCtrl);
                    _steps.Add(stepForPullFromExtern);
                    break;

                case CALDADORActionType.TakeScreenshotImportCurrentOpenDoc:
                    _steps.Add(new TakeScreenshotStepModel(this,
                        new ImportOpenDocStepModel(_readCtrl, this)));
                    break;

                case CALDADORActionType.TakeScreenshotImportDoc:
                    _steps.Add(new TakeScreenshotStepModel(this,
                        new ImportDocStepModel(_readCtrl, DefaultFileNameForScreenshot, false, this)));
                    break;

                case CALDADORActionType.TakeScreenshotImportToWA:
                    _steps.Add(new TakeScreenshotStepModel(this,
                        new ImportToWAStepModel(_readCtrl, DefaultFileNameForScreenshot, false, this)));
                    break;

                case CALDADORActionType.StartWorkflowOnCurrentOpenDoc:
                    _steps.Add(new StartWorkflowStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.StartWorkflowOnSearchResults:
                    _steps.Add(new StartWorkflowOnSearchStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.StartBusinessProcessOnCurrentOpenDoc:
                    _steps.Add(new StartBusinessProcessOnOpenDocStepModel(_readCtrl, this));
                    break;

                case CALDADORActionType.StartBusinessProcessOnSearchResults:
                    _steps.Add(new StartBusinessProcessOnSearchStepModel(_readCtrl, this));
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Builds the category list only once. The categories are added in a fixed order and then
        /// sorted by their description text.
        /// </summary>
        private void InitialCategoryList()
        {
            if (_actionCategoryList != null)
            {
                return;
            }

            _actionCategoryList = new List<ActionCategoryEnumMember>();

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.AssignFields,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.AssignFields))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.ImportDoc,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.ImportDoc))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.RunApp,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.RunApp))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.OpenWebApp,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.OpenWebApp))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.Scan,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.Scan))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.Search,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.Search))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.Pull,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.Pull))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.TakeScreenshot,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.TakeScreenshot))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.StartWorkflow,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.StartWorkflow))
            });

            _actionCategoryList.Add(new ActionCategoryEnumMember
            {
                Value = CALDADORActionCategory.StartBusinessProcess,
                Description = DescriptionUtil.GetDescription(typeof(CALDADORActionCategory),
                    nameof(CALDADORActionCategory.StartBusinessProcess))
            });

            // string.CompareTo compares using the current culture, so the displayed order follows
            // the localized descriptions rather than the enum order.
            _actionCategoryList.Sort((x, y) =>
            {
                var xstring = x.Description;
                var ystring = y.Description;

                return xstring.CompareTo(ystring);
            });
        }

        /// <summary>
        /// Adds one entry for every value of the category enum; a category with no case in the
        /// switch gets an empty list. Example: Pull maps to [PullFromExternalSource,
        /// PullFromClient], so choosing Pull defaults to the external source.
        /// </summary>
        private void InitialTypeMapping()
        {
            if (_typeMapping != null)
            {
                return;
            }

            _typeMapping = new Dictionary<CALDADORActionCategory, List<ActionTypeEnumMember>>();

            Type enumType = typeof(CALDADORActionCategory);
            Array enumValArray = Enum.GetValues(enumType);

            foreach (CALDADORActionCategory category in enumValArray)
            {
                var subTypeEnumList = new List<ActionTypeEnumMember>();
                switch (category)
                {
                    case CALDADORActionCategory.Search:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenClient,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenClient))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenWA,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenWA))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenWL,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenWL))
                        });

                        break;

                    case CALDADORActionCategory.Scan:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenScanning,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenScanning))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenWAScanning,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenWAScanning))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenDocScanning,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenDocScanning))
                        });

                        break;

                    case CALDADORActionCategory.AssignFields:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.AssignFields,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.AssignFields))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.AssignFieldsThroughWA,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.AssignFieldsThroughWA))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.AssignFieldsOfCurrentOpenDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.AssignFieldsOfCurrentOpenDoc))
                        });

                        break;

                    case CALDADORActionCategory.ImportDoc:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.ImportDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.ImportDoc))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.ImportToWA,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.ImportToWA))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.ImportCurrentOpenDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.ImportCurrentOpenDoc))
                        });
                        break;

                    case CALDADORActionCategory.RunApp:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.RunApp,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.RunApp))
                        });

                        break;

                    case CALDADORActionCategory.OpenWebApp:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.OpenWebApp,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.OpenWebApp))
                        });

                        break;

                    case CALDADORActionCategory.Pull:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.PullFromExternalSource,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.PullFromExternalSource))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.PullFromClient,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.PullFromClient))
                        });

                        break;

                    case CALDADORActionCategory.TakeScreenshot:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.TakeScreenshotImportDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.TakeScreenshotImportDoc))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.TakeScreenshotImportToWA,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.TakeScreenshotImportToWA))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.TakeScreenshotImportCurrentOpenDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.TakeScreenshotImportCurrentOpenDoc))
                        });

                        break;

                    case CALDADORActionCategory.StartWorkflow:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.StartWorkflowOnSearchResults,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.StartWorkflowOnSearchResults))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.StartWorkflowOnCurrentOpenDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.StartWorkflowOnCurrentOpenDoc))
                        });

                        break;

                    case CALDADORActionCategory.StartBusinessProcess:

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.StartBusinessProcessOnSearchResults,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.StartBusinessProcessOnSearchResults))
                        });

                        subTypeEnumList.Add(new ActionTypeEnumMember
                        {
                            Value = CALDADORActionType.StartBusinessProcessOnCurrentOpenDoc,
                            Description = DescriptionUtil.GetDescription(typeof(CALDADORActionType),
                                nameof(CALDADORActionType.StartBusinessProcessOnCurrentOpenDoc))
                        });
                        break;
                }

                // Dictionary.Add is used because each enum value is visited once, and the early
                // return above stops a second build.
                _typeMapping.Add(category, subTypeEnumList);
            }
        }

        /// <summary>
        /// Both profile folders are created if missing, whichever scope is asked for. The folder is
        /// then chosen by scope, and IOUtil.GetValidFileName turns the name into an .xml file name
        /// in that folder.
        /// </summary>
        private string GenerateProfilePath(ApplicationScope scope, string name)
        {
            var allUsersProfileFolder = Path.Combine(IOUtil.GetAllUsersAppDataFolder(), "Profiles");
            if (!Directory.Exists(allUsersProfileFolder))
                Directory.CreateDirectory(allUsersProfileFolder);
            var personalProfileFolder = Path.Combine(IOUtil.GetPersonalAppDataFolder(), "Profiles");
            if (!Directory.Exists(personalProfileFolder))
                Directory.CreateDirectory(personalProfileFolder);

            string profileFolder = string.Empty;
            switch (scope)
            {
                case ApplicationScope.Personal:
                    profileFolder = personalProfileFolder;
                    break;

                case ApplicationScope.AllUsers:
                    profileFolder = allUsersProfileFolder;
                    break;
            }

            return IOUtil.GetValidFileName(profileFolder, name, ".xml");
        }

        /// <summary>
        /// Find LF Client window in all Clients
        /// </summary>
        /// <returns></returns>
        private IntPtr FindLFClientWindow()
        {
            // Returns the handle of the first non-null client main window. Failing that it returns
            // the first non-null document viewer, and otherwise IntPtr.Zero. Any exception from
            // the lookup is swallowed and also yields IntPtr.Zero. The client manager is disposed
            // before returning.
            try
            {
                using (ClientManager clientManager = new ClientManager())
                {
                    var mainWindows = clientManager.GetAllClientWindows(ClientWindowType.Main);
                    foreach (MainWindow mainWindow in mainWindows)
                    {
                        if (mainWindow is null)
                        {
                            continue;
                        }
                        return mainWindow.Hwnd;
                    }
                    var docViewers = clientManager.GetAllClientWindows(ClientWindowType.DocViewer);
                    foreach (DocumentViewer docViewer in docViewers)
                    {
                        if (docViewer is null)
                        {
                            continue;
                        }
                        return docViewer.Hwnd;
                    }
                }
            }
            catch { }
            return IntPtr.Zero;
        }

        private void UpdateCanRunProcess()
        {
            // Only the types listed here allow the process option; every other type, including
            // RunApp, OpenWL and the Pull types, sets CanRunProcess to false.
            CanRunProcess = _actionType switch
            {
                CALDADORActionType.OpenClient or CALDADORActionType.OpenScanning or CALDADORActionType.OpenDocScanning or
                    CALDADORActionType.OpenWA or CALDADORActionType.ImportToWA or CALDADORActionType.ImportCurrentOpenDoc or
                    CALDADORActionType.TakeScreenshotImportDoc or CALDADORActionType.TakeScreenshotImportToWA or
                    CALDADORActionType.TakeScreenshotImportCurrentOpenDoc or CALDADORActionType.AssignFields or
                    CALDADORActionType.AssignFieldsThroughWA or CALDADORActionType.AssignFieldsOfCurrentOpenDoc => true,
                _ => false
            };
        }

        #endregion Private Methods
    }
}
