/*
 * Defines the integer error codes used by the connector service and the exception that carries one
 * of them. Code throws CALDADORServiceException with a value from CALDADORServiceErrorCode,
 * optionally adding an inner exception and string parameters; a handler reads ErrorCode and
 * Parameters. The exception's Message is rebuilt from the code alone, so any text meant for the
 * user must travel in Parameters or be looked up by code. Codes are told apart only by their
 * value, so two constants that share a number cannot be distinguished.
 */
namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Error code of AutomationService.
    /// </summary>
    public class CALDADORServiceErrorCode
    {
        #region Const

        /// <summary>
        /// Codes are plain integers read through CALDADORServiceException.ErrorCode and shown in
        /// its Message, so each value must stay unique. FlowBreak is the only negative value, which
        /// keeps it apart from the 20000-and-up range.
        /// </summary>
        public const int FlowBreak = -20000;


        //11.x above 20000
        public const int NotSupported = 20000;
        /// <summary>
        /// Most codes lie at 20000 and above, but they are not listed in numeric order and some
        /// numbers are skipped, for example 20008, 20021 and 20086. NoImportRight (20049) also sits
        /// above UrlNotConfigured (20044), so scan the whole list before choosing a value for a new
        /// code.
        /// </summary>
        public const int NotImplemented = 20001;
        public const int ControlNotFound = 20002;
        public const int TokenNameEmpty = 20003;
        public const int RootElementEmpty = 20004;
        public const int LFServerNotConfigured = 20005;
        public const int LFRepositoryNotConfigured = 20006;
        public const int PathNotExisted = 20007;

        public const int IEControlCouldNotLoad = 20009;
        public const int WAUrlNotConfigured = 20010;
        public const int WLUrlNotConfigured = 20011;

        /// <summary>
        /// Chrome-related codes are spread over 20012 to 20019 and 20087 rather than kept in one
        /// block.
        /// </summary>
        public const int MultiChromeTabWithSameURL = 20012;
        public const int ChromeRemoteDebuggerNotConfigured = 20013;
        public const int NoChromeTabWithURL = 20014;

        public const int FailInitializeJAB = 20015;

        public const int FailReadChromePageUrl = 20016;
        public const int FailConnectChromeRemoteDebugger = 20017;

        public const int ProgramNotConfigured = 20018;

        public const int ChromeNotConfigured = 20019;

        public const int InvalidStructureHierarchy = 20020;

        public const int NoStructureDataFound = 20022;
        public const int ErrorLaunchLFClient = 20023;

        public const int CompatibleLFClientNotFound = 20024;

        public const int ActionTerminated = 20025;
        public const int FailGetFirefoxTab = 20026;

        public const int FailGetIETab = 20027;

        public const int FailReadControlValue = 20028;


        public const int FailAnalyzeApplication = 20029;

        public const int WindowNotSpecified = 20030;

        public const int FailParseTokenValue = 20031;
        public const int WAScanningNotConfigured = 20032;

        /// <summary>
        /// 20033 to 20041 form one unbroken block about document names, templates and field values.
        /// </summary>
        public const int EmptyDocName = 20033;
        public const int TooLongDocName = 20034;
        public const int TemplateNotExisted = 20035;
        public const int InvalidFieldValue = 20036;
        public const int RequiredFieldNotConfigured = 20037;
        public const int TooLongFieldValue = 20038;
        public const int TooMuchFieldValue = 20039;
        public const int FieldNotExisted = 20040;
        public const int FieldValueConstraintViolation = 20041;

        public const int ScanningDomainAccountNotSupport = 20042;

        public const int ImportDocumentNotFound = 20043;

        public const int NoImportRight = 20049;

        public const int UrlNotConfigured = 20044;

        public const int FailToOpenUrl = 20046;

        public const int ScanningNotInstalled = 20045;

        public const int InvalidOCRRegionNotRect = 20047;

        public const int InvalidOCRRegionExceedsBorder = 20048;

        public const int NoSearchRight = 20050;

        public const int FailToTakeScreenshot = 20051;

        /// <summary>
        /// 20052 to 20054 are thrown by ControlTreeConverter.PreProcessingRoot, based on the
        /// window's UI Automation interaction state.
        /// </summary>
        public const int BlockedByModalWindow = 20052;
        public const int WindowIsClosing = 20053;
        public const int WindowNoResponding = 20054;

        public const int ErrorOcrConfigure = 20055;
        public const int OcrLanguageDataNotFound = 20056;

        public const int WebAccessNotSupported = 20057;

        public const int NoClonedConnection = 20058;

        public const int WindowsAuthFailed = 20059;
        public const int UserNameOrPwdIncorrect = 20060;
        public const int TooLongPathName = 20061;

        public const int PdfPwdInvalid = 20062;
        public const int PdfImportCancelled = 20063;
        public const int RepositoryNotFound = 20064;
        public const int InvalidOperation = 20065;

        public const int NoScanRight = 20066;
        public const int NoMultipleScanning = 20067;

        public const int OpenDocumentAlreadyClosed = 20068;

        /// <summary>
        /// 20069 to 20072 cover failures when pushing a value into a control.
        /// </summary>
        public const int ControlToPushNotFound = 20069;
        public const int PatternToPushNotFound = 20070;
        public const int ControlToPushNotEnabled = 20071;
        public const int InvalidValueToPush = 20072;


        /// <summary>
        /// The Firefox codes 20073 to 20077 parallel the Chrome codes 20012, 20013, 20016, 20017
        /// and 20019.
        /// </summary>
        public const int MultiFirefoxTabWithSameURL = 20073;
        public const int FirefoxRemoteDebuggerNotConfigured = 20074;
        public const int FailReadFirefoxPageUrl = 20075;
        public const int FailConnectFirefoxRemoteDebugger = 20076;

        public const int FirefoxNotConfigured = 20077;

        public const int WebAccessLoginDenied = 20078;
        public const int WebAccessBadCredential = 20079;

        public const int SwitchingWindowNotFound = 20080;

        public const int SearchRepositoryTimeout = 20081;

        public const int SwitchingWindowNotLaunch = 20082;

        public const int SwitchingWindowWithUrlNotFound = 20083;
        public const int CreateDocumentUnderRecordSeries = 20084;

        public const int CustomProfilePathInvalid = 20085;
        public const int FailGetChromeTab = 20087;
        public const int InvalidImageFile = 20088;

        public const int AutoScrollingNotSupported = 20089;
        public const int FieldInvalidGroupRow = 20090;
        public const int FieldInvalidGroupAssignMode = 20091;
        public const int FieldGroupInvalidConfigure = 20092;

        public const int WorkflowServerNotFound = 20093;
        public const int BusinessProcessNotFound = 20094;
        public const int BusinessProcessNotConfig = 20095;

        public const int IEJavascriptSyntaxError = 20096;
                                                        

        /// <summary>
        /// 20097 is the highest value defined here.
        /// </summary>
        public const int EdgeChromiumNotConfigured = 20097;

        #endregion Const
    }

    /// <summary>
    /// Exception.
    /// </summary>
    public class CALDADORServiceException : System.Exception
    {
        #region constructors

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="errorCode"></param>
        public CALDADORServiceException(int errorCode):base("")
        {
            // The empty text passed to the base class never shows, because Message is overridden.
            // Parameters stays null with this constructor.
            _errorCode = errorCode;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="parameter"></param>
        public CALDADORServiceException(int errorCode, params string[] parameter)
        {
            // A call with only an error code binds to the one-argument constructor above, not to
            // this one. ControlTreeConverter uses this form to pass a single help URL with
            // FailInitializeJAB.
            _errorCode = errorCode;
            this.Parameters = parameter;
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="innerException"></param>
        public CALDADORServiceException(int errorCode,
            System.Exception innerException)
            : base("",innerException)
        {
            // Keeps the cause as InnerException, while Message still shows only the code.
            // Parameters stays null.
            _errorCode= errorCode;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="innerException"></param>
        /// <param name="parameter"></param>
        public CALDADORServiceException(int errorCode,
            System.Exception innerException, params string[] parameter)
            : base("", innerException)
        {
            // Keeps both the cause and the parameter strings.
            _errorCode = errorCode;
            this.Parameters = parameter;
        }

       

        #endregion






        /// <summary>
        /// Get CALDADOR error code.
        /// </summary>
        public int ErrorCode
        {
            // Returns the code given to the constructor; it cannot change afterwards.
            get { return _errorCode; }
        }

        public override string Message
        {
            // Always built from the code alone, for example "CALDADOR Error Code: 20030" for
            // WindowNotSpecified; any base message is ignored.
            get { return string.Format("CALDADOR Error Code: {0}", _errorCode); }
        }

        /// <summary>
        /// Holds extra strings for the error, such as a help URL. It is null when a constructor
        /// without a parameter list was used, so check for null before indexing.
        /// </summary>
        public string[] Parameters { get; private set; }

        private int _errorCode;
    }
}
