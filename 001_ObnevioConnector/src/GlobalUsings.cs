// One thing under two names: the LFC* and CALDADOR* spellings reach the type that exists.
// LFC -> CALDADOR
global using LFCAppDef = Obnevio.Connector.Models.CALDADORAppDef;
global using LFCAttributeDef = Obnevio.Connector.Models.CALDADORAttributeDef;
global using LFCCustomIcon = Obnevio.Connector.Models.CALDADORCustomIcon;
global using LFCElementDef = Obnevio.Connector.Models.CALDADORElementDef;
global using LFCFlowDef = Obnevio.Connector.Models.CALDADORFlowDef;
global using LFCHotkey = Obnevio.Connector.Models.CALDADORHotkey;
global using LFCProfile = Obnevio.Connector.Models.CALDADORProfile;
global using LFCSerializer = Obnevio.Connector.Models.CALDADORSerializer;
global using LFCStepDef = Obnevio.Connector.Models.CALDADORStepDef;
global using LFCAppScope = Obnevio.Connector.Models.CALDADORAppScope;
global using LFCAppStatus = Obnevio.Connector.Models.CALDADORAppStatus;
global using LFCBuiltInStep = Obnevio.Connector.Models.CALDADORBuiltInStep;
global using LFCScanMode = Obnevio.Connector.Models.CALDADORScanMode;
global using LFCChromeClients = Obnevio.Connector.Models.CALDADORChromeClients;
global using LFCAuthType = Obnevio.Connector.Dialogs.ViewModel.CALDADORAuthType;
global using LFCCommitMethod = Obnevio.Connector.Wizard.Model.CALDADORCommitMethod;
global using LFCRepositoryType = Obnevio.Connector.Wizard.Model.CALDADORRepositoryType;
global using LFCTokenBuilderType = Obnevio.Connector.Wizard.Model.CALDADORTokenBuilderType;
global using LFCDescriptionAttribute = Obnevio.Connector.Utils.CALDADORDescriptionAttribute;
global using LFCEntryToken = Obnevio.Connector.Token.CALDADOREntryToken;
global using LFCWindowTokenItem = Obnevio.Connector.Service.CALDADORWindowTokenItem;
global using LFCServiceException = Obnevio.Connector.Service.CALDADORServiceException;
// CALDADOR -> LFC
global using CALDADORActionCategory = Obnevio.Connector.Models.LFCActionCategory;
global using CALDADORActionType = Obnevio.Connector.Models.LFCActionType;
global using CALDADORGlobalProperty = Obnevio.Connector.Token.LFCGlobalProperty;
global using CALDADORNotifyPropertyChangedBase = Obnevio.Connector.Wpf.LFCNotifyPropertyChangedBase;
global using CALDADORWindowAnalyseMode = Obnevio.Connector.Models.LFCWindowAnalyseMode;
global using CALDADORWindowType = Obnevio.Connector.Service.LFCWindowType;
global using CALDADORTokenType = Obnevio.Connector.Models.LFCTokenType;
global using CALDADORTokenValue = Obnevio.Connector.Models.LFCTokenValue;
global using CALDADORWindowToken = Obnevio.Connector.Service.LFCWindowToken;
global using CALDADORLoginDialogWithServerRepo = Obnevio.Connector.Dialogs.LFCLoginDialogWithServerRepo;
global using CALDADORLoginDialogWithServerRepoViewModel = Obnevio.Connector.Dialogs.ViewModel.LFCLoginDialogWithServerRepoViewModel;
global using CALDADORRegPattern = Obnevio.Connector.Dialogs.ViewModel.LFCRegPattern;
global using LFCProfileOverride = Obnevio.Connector.Models.CALDADORProfileOverride;
global using LFCProfileOverrideSettingDef = Obnevio.Connector.Models.CALDADORProfileOverrideSettingDef;
// Other names of one thing
global using AssignFieldMode = Obnevio.Connector.Service.AssignFieldValueMode;
global using AssignFieldValueEvaluationMode = Obnevio.Connector.Service.AssignFieldValueMode;
global using ResourceUtil = Obnevio.Connector.Utils.LFCSR;
// Wizard pages: the LFC* spelling of a page reaches its CALDADOR* class
global using LFCWizardReadCtrlPageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardReadCtrlPageViewModel;
global using LFCWizardReadCtrlPageView = Obnevio.Connector.Wizard.View.CALDADORWizardReadCtrlPageView;
global using LFCWizardRunProcessPageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardRunProcessPageViewModel;
global using LFCWizardRunProcessPageView = Obnevio.Connector.Wizard.View.CALDADORWizardRunProcessPageView;
global using LFCWizardNetworkRepoPageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardNetworkRepoPageViewModel;
global using LFCWizardNetworkRepoPageView = Obnevio.Connector.Wizard.View.CALDADORWizardNetworkRepoPageView;
global using LFCWizardSearchPageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardSearchPageViewModel;
global using LFCWizardSearchPageView = Obnevio.Connector.Wizard.View.CALDADORWizardSearchPageView;
global using LFCWizardWARepoPageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardWARepoPageViewModel;
global using LFCWizardWARepoPageView = Obnevio.Connector.Wizard.View.CALDADORWizardWARepoPageView;
global using LFCWizardAssignTemplatePageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardAssignTemplatePageViewModel;
global using LFCWizardAssignTemplatePageView = Obnevio.Connector.Wizard.View.CALDADORWizardAssignTemplatePageView;
global using LFCWizardAssignFieldPageViewModel = Obnevio.Connector.Wizard.ViewModel.CALDADORWizardAssignFieldPageViewModel;
global using LFCWizardAssignFieldPageView = Obnevio.Connector.Wizard.View.CALDADORWizardAssignFieldPageView;
