namespace Obnevio.Connector.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    ///   Keys read only by name (ResourceUtil, LFCSR, CALDADORDescriptionAttribute) have no property here.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Obnevio.Connector.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ERR20094 {
            get {
                return ResourceManager.GetString("ERR20094", resourceCulture);
            }
        }
        
        internal static string ERR20095 {
            get {
                return ResourceManager.GetString("ERR20095", resourceCulture);
            }
        }
        
        internal static string LFCSystemToken_Datetime_DisplayName {
            get {
                return ResourceManager.GetString("LFCSystemToken_Datetime_DisplayName", resourceCulture);
            }
        }
        
        internal static string LFCToken_Field_DisplayName {
            get {
                return ResourceManager.GetString("LFCToken_Field_DisplayName", resourceCulture);
            }
        }
        
        internal static string LFCToken_Field_NeedLoad {
            get {
                return ResourceManager.GetString("LFCToken_Field_NeedLoad", resourceCulture);
            }
        }
        
        internal static string LFCToken_Field_NoSearchResult {
            get {
                return ResourceManager.GetString("LFCToken_Field_NoSearchResult", resourceCulture);
            }
        }
        
        internal static string LFCToken_System_DisplayName {
            get {
                return ResourceManager.GetString("LFCToken_System_DisplayName", resourceCulture);
            }
        }
        
        internal static string LFCToken_Window_DisplayName {
            get {
                return ResourceManager.GetString("LFCToken_Window_DisplayName", resourceCulture);
            }
        }
        
        internal static string LFCTokenDisplayName_LFCTokenWinAcct {
            get {
                return ResourceManager.GetString("LFCTokenDisplayName_LFCTokenWinAcct", resourceCulture);
            }
        }
        
        internal static string LFCWindowToken_Title_DisplayName {
            get {
                return ResourceManager.GetString("LFCWindowToken_Title_DisplayName", resourceCulture);
            }
        }
        
        internal static string LFCWindowToken_Url_DisplayName {
            get {
                return ResourceManager.GetString("LFCWindowToken_Url_DisplayName", resourceCulture);
            }
        }
        
        internal static string Step_BpConfig_Description {
            get {
                return ResourceManager.GetString("Step_BpConfig_Description", resourceCulture);
            }
        }
        
        internal static string Step_BpConfig_Name {
            get {
                return ResourceManager.GetString("Step_BpConfig_Name", resourceCulture);
            }
        }
        
        internal static string STR_ACTION_ASSIGNFIELDS_COMPLETE {
            get {
                return ResourceManager.GetString("STR_ACTION_ASSIGNFIELDS_COMPLETE", resourceCulture);
            }
        }
        
        internal static string STR_ACTION_ASSIGNFIELDS_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("STR_ACTION_ASSIGNFIELDS_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        internal static string STR_ACTION_STARTBP_COMPLETE {
            get {
                return ResourceManager.GetString("STR_ACTION_STARTBP_COMPLETE", resourceCulture);
            }
        }
        
        internal static string STR_ACTION_STARTBP_COMPLETE_SINGLE {
            get {
                return ResourceManager.GetString("STR_ACTION_STARTBP_COMPLETE_SINGLE", resourceCulture);
            }
        }
        
        internal static string STR_ANALYZING_APP {
            get {
                return ResourceManager.GetString("STR_ANALYZING_APP", resourceCulture);
            }
        }
        
        internal static string STR_ASSIGN_FIELD_NO_OPEN_DOC {
            get {
                return ResourceManager.GetString("STR_ASSIGN_FIELD_NO_OPEN_DOC", resourceCulture);
            }
        }
        
        internal static string STR_ASSIGN_FIELDS_MULTIPLE_DOCS {
            get {
                return ResourceManager.GetString("STR_ASSIGN_FIELDS_MULTIPLE_DOCS", resourceCulture);
            }
        }
        
        internal static string STR_ASSIGN_FIELDS_PART1 {
            get {
                return ResourceManager.GetString("STR_ASSIGN_FIELDS_PART1", resourceCulture);
            }
        }
        
        internal static string STR_ASSIGN_FIELDS_PART2 {
            get {
                return ResourceManager.GetString("STR_ASSIGN_FIELDS_PART2", resourceCulture);
            }
        }
        
        internal static string STR_ASSIGN_FIELDS_THE_DOC {
            get {
                return ResourceManager.GetString("STR_ASSIGN_FIELDS_THE_DOC", resourceCulture);
            }
        }
        
        internal static string STR_ASSIGN_OPEN_DOC_FIELDS {
            get {
                return ResourceManager.GetString("STR_ASSIGN_OPEN_DOC_FIELDS", resourceCulture);
            }
        }
        
        internal static string STR_COMMITVALIDATION_NOCONTROL {
            get {
                return ResourceManager.GetString("STR_COMMITVALIDATION_NOCONTROL", resourceCulture);
            }
        }
        
        internal static string STR_INFO_StartBpOnSearch {
            get {
                return ResourceManager.GetString("STR_INFO_StartBpOnSearch", resourceCulture);
            }
        }
        
        internal static string STR_INFO_StartBpOnSearch_Single {
            get {
                return ResourceManager.GetString("STR_INFO_StartBpOnSearch_Single", resourceCulture);
            }
        }
        
        internal static string Str_Menu_TokenDialog {
            get {
                return ResourceManager.GetString("Str_Menu_TokenDialog", resourceCulture);
            }
        }
        
        internal static string STR_OCR_REGION {
            get {
                return ResourceManager.GetString("STR_OCR_REGION", resourceCulture);
            }
        }
        
        internal static string STR_INFO_StartWorkflow {
            get {
                return ResourceManager.GetString("STR_INFO_StartWorkflow", resourceCulture);
            }
        }
        
        internal static string STR_EXIT_FLOWS_RUNNING {
            get {
                return ResourceManager.GetString("STR_EXIT_FLOWS_RUNNING", resourceCulture);
            }
        }
        
        internal static string STR_IMPORTING_DOC {
            get {
                return ResourceManager.GetString("STR_IMPORTING_DOC", resourceCulture);
            }
        }
        
        internal static string STR_STARTING_WORKFLOW {
            get {
                return ResourceManager.GetString("STR_STARTING_WORKFLOW", resourceCulture);
            }
        }
        
        internal static string STR_OPENING_CLIENT {
            get {
                return ResourceManager.GetString("STR_OPENING_CLIENT", resourceCulture);
            }
        }
        
        internal static string STR_OPENING_SCAN {
            get {
                return ResourceManager.GetString("STR_OPENING_SCAN", resourceCulture);
            }
        }
        
        internal static string STR_OPENING_WA {
            get {
                return ResourceManager.GetString("STR_OPENING_WA", resourceCulture);
            }
        }
        
        internal static string STR_OPENING_WEBAPP {
            get {
                return ResourceManager.GetString("STR_OPENING_WEBAPP", resourceCulture);
            }
        }
        
        internal static string STR_OPENING_WL {
            get {
                return ResourceManager.GetString("STR_OPENING_WL", resourceCulture);
            }
        }
        
        internal static string STR_PRODUCT_EXPIRED {
            get {
                return ResourceManager.GetString("STR_PRODUCT_EXPIRED", resourceCulture);
            }
        }
        
        internal static string STR_PUSHING_DATA_TO_CONTROL {
            get {
                return ResourceManager.GetString("STR_PUSHING_DATA_TO_CONTROL", resourceCulture);
            }
        }
        
        internal static string STR_PUSHING_DATA_TO_CONTROL_FOR {
            get {
                return ResourceManager.GetString("STR_PUSHING_DATA_TO_CONTROL_FOR", resourceCulture);
            }
        }
        
        internal static string STR_READING_CONTROLS {
            get {
                return ResourceManager.GetString("STR_READING_CONTROLS", resourceCulture);
            }
        }
        
        internal static string STR_READING_CONTROLS_FOR {
            get {
                return ResourceManager.GetString("STR_READING_CONTROLS_FOR", resourceCulture);
            }
        }
        
        internal static string STR_RUNNING_APP {
            get {
                return ResourceManager.GetString("STR_RUNNING_APP", resourceCulture);
            }
        }
        
        internal static string STR_SEARCHRESULT_NOQUERY {
            get {
                return ResourceManager.GetString("STR_SEARCHRESULT_NOQUERY", resourceCulture);
            }
        }
        
        internal static string STR_SEARCHRESULT_NORESULT {
            get {
                return ResourceManager.GetString("STR_SEARCHRESULT_NORESULT", resourceCulture);
            }
        }
        
        internal static string STR_STARTBP_AfterOtherAction {
            get {
                return ResourceManager.GetString("STR_STARTBP_AfterOtherAction", resourceCulture);
            }
        }
        
        internal static string STR_TAKING_SCREENSHOT {
            get {
                return ResourceManager.GetString("STR_TAKING_SCREENSHOT", resourceCulture);
            }
        }
        
        internal static string STR_TASK_AUTHENTICATING {
            get {
                return ResourceManager.GetString("STR_TASK_AUTHENTICATING", resourceCulture);
            }
        }
        
        internal static string STR_TASK_ERROR {
            get {
                return ResourceManager.GetString("STR_TASK_ERROR", resourceCulture);
            }
        }
        
        internal static string STR_TASK_LAUNCHING {
            get {
                return ResourceManager.GetString("STR_TASK_LAUNCHING", resourceCulture);
            }
        }
        
        internal static string STR_TASK_RESULTS {
            get {
                return ResourceManager.GetString("STR_TASK_RESULTS", resourceCulture);
            }
        }
        
        internal static string STR_TASK_SEARCHING {
            get {
                return ResourceManager.GetString("STR_TASK_SEARCHING", resourceCulture);
            }
        }
        
        internal static string STR_TASK_SIGNIN_REQUIRED {
            get {
                return ResourceManager.GetString("STR_TASK_SIGNIN_REQUIRED", resourceCulture);
            }
        }
        
        internal static string STR_TOOLTIP_CANCELFLOW {
            get {
                return ResourceManager.GetString("STR_TOOLTIP_CANCELFLOW", resourceCulture);
            }
        }
        
        internal static string STR_TOOLTIP_CONTINUEFLOW {
            get {
                return ResourceManager.GetString("STR_TOOLTIP_CONTINUEFLOW", resourceCulture);
            }
        }
    }
}
