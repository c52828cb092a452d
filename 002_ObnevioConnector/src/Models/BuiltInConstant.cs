using System;
using System.Diagnostics;
using System.Reflection;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Constant strings, which present property names of step definition elements
    /// </summary>
    class BuiltInConstant
    {
        /// <summary>
        /// Name of the substring string function
        /// </summary>
        public const string StringFunction_SubString = "substring";

        /// <summary>
        /// Name of the split string function
        /// </summary>
        public const string StringFunction_Split = "split";

        /// <summary>
        /// Name of the trim string function
        /// </summary>
        public const string StringFunction_Trim = "trim";

        /// <summary>
        /// Start parameter of the substring string function
        /// </summary>
        public const string StringFunction_SubString_Start = "Start";

        /// <summary>
        /// Length parameter of the substring string function
        /// </summary>
        public const string StringFunction_SubString_Length = "Length";

        /// <summary>
        /// Delimiters parameter of the split string function
        /// </summary>
        public const string StringFunction_Split_Delimiters = "Delimiters";

        /// <summary>
        /// Index of the returned part for the split string function
        /// </summary>
        public const string StringFunction_Split_RetIndex = "IndexToReturn";

        /// <summary>
        /// Property of condition step for if the result of the condition has error.
        /// </summary>
        public static string IgnoreError = "IgnoreError";

        /// <summary>
        /// Property of condition step for the condition statement
        /// </summary>
        public static string Condition = "Condition";

        /// <summary>
        /// Property of read/write control step for the control property
        /// </summary>
        public static string Property = "Property";

        /// <summary>
        /// Property of read control step for if current control is a structure.
        /// </summary>
        public static string IsStructure = "IsStructure";

        /// <summary>
        /// Property of read control step for structure hierarchy string.
        /// </summary>
        public static string StructureHierarchy = "StructureHierarchy";

        /// <summary>
        /// Property of read search step for Server Hostname. File Export: file path
        /// </summary>
        public static string LFServer = "LFServer";

        /// <summary>
        /// Property of read search step for Repository name. File Export: export all versions
        /// </summary>
        public static string LFRepository = "LFRepository";

        /// <summary>
        /// Property of read search step for logon.
        /// </summary>
        public static string WindowsAuth = "WindowsAuth";

        /// <summary>
        /// Property of Web Client step for if use SSL
        /// </summary>
        public static string UseSSL = "UseSSL";

        /// <summary>
        /// Property of read search step for web server port
        /// </summary>
        public static string LFPort = "LFPort";

        /// <summary>
        ///  Property of Web Client step: URL
        /// </summary>
        public static string Url = "Url";

        /// <summary>
        ///  Property of Web Client step: LFQ
        /// </summary>
        public static string LFQuery = "LFQuery";

        /// <summary>
        /// Property of LF client step for if open the view window immediately search which only have one item
        /// </summary>
        public static string OpenIfOneResult = "OpenIfOneResult";

        /// <summary>
        /// Property of search step for open LF client item view in a new window.
        /// </summary>
        public static string ShowInNewWindow = "ShowInNewWindow";

        /// <summary>
        /// Property of Web Client step for Custom Option "expand"
        /// </summary>
        public static string ShowSearchPane = "ShowSearchPane";

        /// <summary>
        /// Property of javascript step for javascript string
        /// </summary>
        public static string Javascript = "Javascript";

        /// <summary>
        /// Property of javascript step for location of Token XHR
        /// </summary>
        public static string TokenProperty = "TokenProperty";

        /// <summary>
        /// Property of program step for program path with arguments 
        /// </summary>
        public static string Program = "Program";

        /// <summary>
        /// Property of program step for program arguments 
        /// </summary>
        public static string Arguments = "Arguments";

        /// <summary>
        /// Property of export to LF step for mapping between error strings and their replace string
        /// </summary>
        public static string LFFieldMapping = "LFFieldMapping";

        /// <summary>
        /// Constant string for LF field name
        /// </summary>
        public static string LFFieldName = "LFField";

        /// <summary>
        /// Constant string for LF field value
        /// </summary>
        public static string LFFieldValue = "LFValue";

        /// <summary>
        /// Constant string for LF template name
        /// </summary>
        public static string LFTemplate = "LFTemplate";

        /// <summary>
        /// Property of Import to LF step for destination folder path
        /// </summary>
        public static string LFFolderPath = "LFFolderPath";

        /// <summary>
        /// Property of Import to LF step for document name
        /// </summary>
        public static string LFDocumentName = "LFDocumentName";

        /// <summary>
        /// Property of Import to LF step for Scan mode
        /// </summary>
        public static string ScanMode = "ScanMode";

        /// <summary>
        /// Property of Import to LF step for filename pattern
        /// </summary>
        public static string Pattern = "Pattern";

        /// <summary>
        /// Property of Import to LF step for import type
        /// </summary>
        public static string Type = "Type";

        /// <summary>
        /// Property of Import to LF step for if retain EDoc file extension
        /// </summary>
        public static string RetainEdocFileExtension = "RetainEdocFileExtension";

        /// <summary>
        /// Property of Import to LF step for if convert Obnevio PDF annotations into PDF annotations
        /// </summary>
        public static string ConvertPdfAnnotation = "ConvertPdfAnnotation";

        /// <summary>
        /// Property of Import to LF step for the target value of the image resolution.
        /// </summary>
        public static string PdfImportResolution = "PdfImportResolution";

        /// <summary>
        /// Property of Import to LF step for if keeps the original resolution.
        /// </summary>
        public static string PdfImportMonochrome = "PdfImportMonochrome";

        /// <summary>
        /// Property of Import to LF step for if generate OCRed pages
        /// </summary>
        public static string GeneratePdfPages = "GeneratePdfPages";

        /// <summary>
        /// Property of Import to LF step for timeout of a import process
        /// </summary>
        public static string TimeOut = "Timeout";

        /// <summary>
        /// Property of Import to LF step for the option of closing the import window after storing the file
        /// </summary>
        public static string CloseAfterStore = "CloseAfterStoring";

        /// <summary>
        /// Property of Open Scan step for file path
        /// </summary>
        public static string FilePath = "FilePath";

        /// <summary>
        /// Property of Command step for the option of if fill value when canceled
        /// </summary>
        public static string FillValue = "FillValue";

        /// <summary>
        /// Property of Input step for the hint to input
        /// </summary>
        public static string Hint = "Hint";

        /// <summary>
        /// Property for the output tokens
        /// </summary>
        public static string Token = "Token";

        /// <summary>
        /// Property of Open LF client step for the open item id
        /// </summary>
        public static string EntryID = "EntryId";

        /// <summary>
        /// Property of Assign LF field/template step for the target page
        /// </summary>
        public static string InsertAtPage = "InsertAtPage";

        /// <summary>
        /// Property of Assign LF field/template step for if is document
        /// </summary>
        public static string IsDocument = "IsDocument";

        /// <summary>
        /// Property of Import to LF step for field column
        /// </summary>
        public static string LFColumnName = "ColName";

        /// <summary>
        /// Property of Import step for field column
        /// </summary>
        public static string IsFieldColumn = "IsField";

        /// <summary>
        /// Property of Import to LF step for source file path
        /// </summary>
        public static string SourceFilePath = "SourceFilePath";

        /// <summary>
        /// Property of the name of the Obnevio Volume
        /// </summary>
        public static string VolumeName = "VolumeName";

        /// <summary>
        /// Property of Import step for if extract EDoc file text
        /// </summary>
        public static string ExtractEdocText = "ExtractEdocText";

        /// <summary>
        /// Property of the PDF import step for if keeps PDF file
        /// </summary>
        public static string KeepPDFFile = "KeepPDFFile";

        /// <summary>
        /// Property of the PDF import step for rectangle area.
        /// </summary>
        public const string RegionRect = "RegionRect";

        /// <summary>
        /// Property of the url of the current web app
        /// </summary>
        public static string WebUrl = "WebUrl";

        /// <summary>
        /// If the link should be encoded.
        /// </summary>
        public static string EnableEncodeUrl = "EncodeUrl";

        /// <summary>
        /// Use the single result if the searching result is multiple.
        /// </summary>
        public static string FirstOnly = "FirstOnly";

        /// <summary>
        /// Indicate which mode is used while assigning a Field
        /// </summary>
        public static string AssignFieldValueMode = "AssignFieldMode";

        /// <summary>
        /// Indicate which mode is used while assigning a template
        /// </summary>
        public static string AssignTemplateMode = "AssignTemplateMode";

        /// <summary>
        /// New template name while assigning template with OverwriteWithNewTemplate mode.
        /// </summary>
        public static string NewTemplate = "NewTemplate";

        /// <summary>
        /// Remove existing fields while assigning template with OverwriteWithNewTemplate mode.
        /// </summary>
        public static string RemoveOldFields = "RemoveOldFields";

        /// <summary>
        /// Launch Obnevio Client client step.
        /// </summary>
        public static string LaunchClient = "LaunchClient";

        /// <summary>
        /// Current Connector version
        /// </summary>
        static string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;

        /// <summary>
        /// Current test application name
        /// </summary>
        public static string ApplicationNameForTest = $"$_h8Lu9Fb2_NL$CALDADOR (Obnevio Connector ({version}) Test connection)";

        /// <summary>
        /// Current application name
        /// </summary>
        public static string ApplicationName = $"Obnevio Connector ({version})";

        /// <summary>
        /// Constant for Overwrite existing field value mode
        /// </summary>
        public static string Overwrite = "Overwrite";

        /// <summary>
        /// Constant for SaveAsNewVersion existing field value mode
        /// </summary>
        public static string SaveAsNewVersion = "SaveAsNewVersion";

        /// <summary>
        /// Property of program step for wait scanner app exit before go to next step
        /// </summary>
        public static string WaitScanExit = "WaitScanExit";

        /// <summary>
        /// Property of open scan result in web step for the Webaccess url
        /// </summary>
        public static string WebAccessUrl = "WAUrl";

        /// <summary>
        /// Property of OCR region step for Process Name
        /// </summary>
        public static string ProcessName = "ProcessName";

        /// <summary>
        /// Property of OCR region step for Window Title
        /// </summary>
        public static string WindowTitle = "WindowTitle";

        /// <summary>
        /// Property of OCR region and Switch Workinbg Window step for Window Class
        /// </summary>
        public static string WindowClass = "WindowClass";

        /// <summary>
        /// Property of flow for preferring web client
        /// </summary>
        public static string PreferWeb = "PreferWeb";

        /// <summary>
        /// Property of screenshot step for screenshot capture mode (scroll mode/select mode)
        /// </summary>
        public static string ScreenshotCaptureMode = "CaptureMode";

        /// <summary>
        /// Property of screenshot step for screenshot capture action (import to LF/export to file)
        /// </summary>
        public static string ScreenshotTakeAction = "TakeAction";

        /// <summary>
        /// Property of screenshot step for if use advanced stitch algorithn when comparing two exact pixel rows.
        /// </summary>
        public static string UseAdvancedStitchAlgorithm = "UseAdvancedStitchAlgorithm";

        /// <summary>
        /// Property of screenshot step for screenshot capture time interval
        /// </summary>
        public static string CaptureInterval = "CaptureInterval";

        /// <summary>
        /// Property of screenshot step for if separate image into 8.5x11in (3350x2550) pages before storing to Obnevio Repository.
        /// </summary>
        public static string SeparateIntoLFPages = "SeparateIntoLFPages";

        /// <summary>
        /// Property of screenshot step for image height of each page
        /// </summary>
        public static string ImageHeightOfEachPage = "ImageHeightOfEachPage";

        /// <summary>
        /// Property of Controls display step for default value
        /// </summary>
        public static string DefaultValue = "DefaultValue";

        /// <summary>
        ///  Property of start workflow step: Url
        /// </summary>
        public static string WorkflowUrl = "WorkflowUrl";

        /// <summary>
        ///  Property of start workflow step: Workflow Name
        /// </summary>
        public static string WorkflowName = "WorkflowName";

        /// <summary>
        /// Property of start workflow step for Starting entry origin
        /// </summary>
        public static string StartingEntryOrigin = "StartingEntryOrigin";

        /// <summary>
        /// Property of workflow parameter in start workflow step
        /// </summary>
        public static string WFParameterMapping = "WFParameterMapping";

        /// <summary>
        /// Constant string for workflow parameter name
        /// </summary>
        public static string WFParameterName = "WFParameterName";

        /// <summary>
        /// Constant string for workflow parameter value
        /// </summary>
        public static string WFParameterValue = "WFParameterValue";

        /// <summary>
        /// Property of Input step for if is multi-value input control
        /// </summary>
        public static string WFParameterIsMultiValue = "WFParameterIsMultiValue";

        /// <summary>
        /// Property of start business process step for the business process name
        /// </summary>
        public static string BusinessProcessName = "BusinessProcessName";

        /// <summary>
        /// Property of "Assign a Field after Other Action" step for eagerly retrieve results
        /// </summary>
        public static string EagerlyRetrieveResults = "EagerlyRetrieveResults";

        /// <summary>
        /// Property of Preview tokens before run a flow
        /// </summary>
        public static string PreviewTokenValues = "PreviewTokenValues";

        /// <summary>
        /// Name of the element for commit step
        /// </summary>
        public static string CommitControlElementName = "CommitControl";

        /// <summary>
        /// Name of the element for commit keyboard for step
        /// </summary>
        public static string CommitKeyboardElementName = "SendKeyboardEnter";

        /// <summary>
        /// Post action attribute for Import as New Document step
        /// </summary>
        public static string PostAction = "PostAction";

        /// <summary>
        /// Destination folder attribute for Import as New Document step
        /// </summary>
        public static string DestinationFolder = "DestinationFolder";

        /// <summary>
        /// Returns CALDADOR built in step given String value, or Custom.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static CALDADORBuiltInStep Convert(string value)
        {
            // Matching uses the enum member names exactly as declared, so the parse is case
            // sensitive. A null value, an empty value or an unknown name falls through to Custom.
            // Enum.TryParse also accepts numeric text, so a value like "5" parses to OpenLFClient
            // rather than Custom.
            if (Enum.TryParse(value, out CALDADORBuiltInStep step))
            {
                return step;
            }
            // Any step type that is not a built-in name is treated as a custom step, so a
            // misspelled built-in name quietly becomes Custom instead of raising an error.
            return CALDADORBuiltInStep.Custom;
        }

        /// <summary>
        /// Convert a CALDADOR built in step to string
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public static string Convert(CALDADORBuiltInStep step)
        {
            // The "G" format writes the member name, which is what Convert(string) parses back.
            // Renaming an enum member therefore breaks every stored step that uses the old name.
            return step.ToString("G");
        }

        /// <summary>
        /// Token of the source folder 
        /// </summary>
        public static string SourceFolderTokenName = "%(SourceFolder)";

        /// <summary>
        /// Property for if the repository is a cloud repository
        /// </summary>
        public static string LFRepositoryType = "IsCloud";

        /// <summary>
        /// Property of custom flow for Obnevio DirectAccess service logon username 
        /// </summary>
        public static string LFDSAuth = "LFDSAuth";

        /// <summary>
        /// Property of custom flow for Obnevio DirectAccess service URL
        /// </summary>
        public static string LFDSAddress = "LFDSAddress";

        /// <summary>
        /// Property of custom flow for Obnevio DirectAccess service Realm
        /// </summary>
        public static string LFDSRealm = "LFDSRealm";
    }
}
