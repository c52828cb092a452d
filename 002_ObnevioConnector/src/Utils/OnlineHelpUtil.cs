using System;
using System.Linq;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Online Help page 
    /// </summary>
    /// <remarks>
    /// This enum will be used in OnlineHelpUtil.cs.
    /// </remarks>
    internal enum OnlineHelpPage
    {
        /// <summary>
        /// Main Window
        /// </summary>
        MainWindow,

        /// <summary>
        /// Matching Criteria Page
        /// </summary>
        MatchingCriteria,

        /// <summary>
        /// Actions and Application Page
        /// </summary>
        ActionAndApplication,

        /// <summary>
        /// Define Tokens Page
        /// </summary>
        DefineTokens,

        /// <summary>
        /// External Program Page
        /// </summary>
        ExternalProgram,

        /// <summary>
        /// Keyboard Shortcuts Page
        /// </summary>
        KeyboardShortcut,

        /// <summary>
        /// Test Page
        /// </summary>
        Test,

        /// <summary>
        /// Chrome pre configuration Page
        /// </summary>
        ChromePreConfiguration,

        /// <summary>
        /// JAB pre configuration Page
        /// </summary>
        JABPreConfiguration,

        /// <summary>
        /// Firefox pre configuration Page
        /// </summary>
        FirefoxPreConfiguration,

        /// <summary>
        /// Search Repository Page
        /// </summary>
        SearchRepository,

        /// <summary>
        /// Assign Fields Page
        /// </summary>
        AssignFields,

        /// <summary>
        /// Scanning Repository Page
        /// </summary>
        ScanningRepository,

        /// <summary>
        /// Scanning Options Page
        /// </summary>
        ScanOptions,

        /// <summary>
        /// Test Utility Page
        /// </summary>
        TestUtility,

        /// <summary>
        /// Token Dialog Page
        /// </summary>
        TokenDialog,

        /// <summary>
        /// Fields Picker Dialog Page
        /// </summary>
        FieldsPickerDialog,

        /// <summary>
        /// Import Page
        /// </summary>
        Import,

        /// <summary>
        /// Launch a Website Page
        /// </summary>
        OpenWebsite,

        /// <summary>
        /// Place Results
        /// </summary>
        ButtonPosition,

        /// <summary>
        /// Write Data to an Application
        /// </summary>
        WriteData,

        /// <summary>
        /// Take a Screenshot
        /// </summary>
        TakeScreenshot,

        /// <summary>
        /// Run Process
        /// </summary>
        RunProcess,

        /// <summary>
        /// Start Workflow
        /// </summary>
        StartWorkflow,

        /// <summary>
        /// Run Business Process
        /// </summary>
        StartBusinessProcess,

        /// <summary>
        /// Updating profiles from previous verison
        /// </summary>
        ProfileConversion,

        /// <summary>
        /// Command Line
        /// </summary>
        CommandLine,

        /// <summary>
        /// Edge Chromium pre configuration Page
        /// </summary>
        EdgeChromiumPreConfiguration
    }

    /// <summary>
    /// help topic will be used to indicate which help topic will show when user click help button
    /// </summary>
    internal class OnlineHelpUtil
    {
        /// <summary>
        /// Every help link is this base plus a page name and anchor; changing it moves all help
        /// links.
        /// </summary>
        private const string HELPURL = "https://docs.example/documentation/11/administration/en-us/Default.htm#../Subsystems/Connector/Content/";

        // This field caches the ProgRefVersion.
        private static string appVersion = "";

        /// <summary>
        /// Open the help page
        /// </summary>
        /// <param name="page">The OnlineHelpPage enum indicates a spectific page</param>
        public static void OpenHelp(OnlineHelpPage page)
        {
            // Passes through UrlUtils.OpenUri, which opens nothing if the built string is not an
            // absolute URI.
            UrlUtils.OpenUri(ConstructHelpUrl(page));
        }

        /// <summary>
        /// Construct the help URL
        /// </summary>
        /// <param name="page">The OnlineHelpPage enum indicates a spectific page</param>
        /// <returns>The URL of a spectific help page</returns>
        internal static string ConstructHelpUrl(OnlineHelpPage page)
        {
            // the code below is to get the subpage of the spec page
            var subpage = string.Empty;
            switch (page)
            {
                case OnlineHelpPage.MainWindow: // Main Window
                    subpage = @"CreatingAProfile.htm";
                    break;

                case OnlineHelpPage.ActionAndApplication: // Actions and Application Window
                    subpage = @"CreatingAProfile.htm#Createprofile";
                    break;

                case OnlineHelpPage.DefineTokens: // Define Tokens Window
                    subpage = @"CreatingAProfile.htm#Getinformation";
                    break;

                case OnlineHelpPage.ExternalProgram: // External Program Window
                    subpage = @"CreatingAProfile.htm#LaunchanotherApplication";
                    break;

                case OnlineHelpPage.KeyboardShortcut: // Keyboard Shortcuts Window
                    // ButtonPosition points to the same anchor.
                    subpage = @"CreatingAProfile.htm#RunningtheProfile";
                    break;

                case OnlineHelpPage.Test: // Test Window
                    subpage = @"CreatingAProfile.htm#Test";
                    break;
                case OnlineHelpPage.ChromePreConfiguration: // Chrome Pre Configuratin Window
                    subpage = @"Configuring-the-Third-Party-Application.htm#Chrome";
                    break;

                case OnlineHelpPage.JABPreConfiguration: // JAB Pre Configuration Window
                    subpage = @"Configuring-the-Third-Party-Application.htm#Java-basedapplications";
                    break;

                case OnlineHelpPage.FirefoxPreConfiguration: // Firefox Pre Configuration Window
                    subpage = @"Configuring-the-Third-Party-Application.htm#Firefox";
                    break;

                case OnlineHelpPage.SearchRepository: // Searching Repository Dialog
                    subpage = @"CreatingAProfile.htm#SearchforDocuments";
                    break;

                case OnlineHelpPage.ScanningRepository: // ScanningRepository Dialog
                    subpage = @"CreatingAProfile.htm#ScanDocumentsorPages";
                    break;

                // Shares the ScanningRepository anchor.
                case OnlineHelpPage.ScanOptions:
                    subpage = @"CreatingAProfile.htm#ScanDocumentsorPages";
                    break;

                case OnlineHelpPage.TestUtility: // Test Utility Window
                    subpage = @"TestUtility.htm";
                    break;

                case OnlineHelpPage.TokenDialog: // Tokens Dialog
                    subpage = @"Tokens.htm";
                    break;

                case OnlineHelpPage.FieldsPickerDialog: // Fields Picker Dialog
                    subpage = @"FieldsPickerDialog.htm";
                    break;

                case OnlineHelpPage.AssignFields: // Assign Fields Window
                    subpage = @"CreatingAProfile.htm#AssignTemplatesandFieldstoSearchResultsortheCurrentlyOpenObnevioDocument";
                    break;

                case OnlineHelpPage.Import: // Import Window
                    subpage = @"CreatingAProfile.htm#ImportDocumentsorPages";
                    break;

                case OnlineHelpPage.OpenWebsite:
                    subpage = @"CreatingAProfile.htm#LaunchaWebsite";
                    break;
                case OnlineHelpPage.ButtonPosition:
                    subpage = @"CreatingAProfile.htm#RunningtheProfile";
                    break;

                case OnlineHelpPage.WriteData:
                    subpage = @"CreatingAProfile.htm#WriteDatatoanApplication";
                    break;

                case OnlineHelpPage.TakeScreenshot:
                    subpage = @"CreatingAProfile.htm#TakeaScreenshot";
                    break;

                case OnlineHelpPage.RunProcess:
                    subpage = @"CreatingAProfile.htm#RunProcess";
                    break;

                case OnlineHelpPage.StartWorkflow:
                    subpage = @"CreatingAProfile.htm#StartWorkflow";
                    break;

                case OnlineHelpPage.StartBusinessProcess:
                    subpage = @"CreatingAProfile.htm#StartWorkflowBusinessProcess";
                    break;
                case OnlineHelpPage.ProfileConversion:
                    subpage = @"Installation.htm#UpdatingProfilesfromPreviousVersions";
                    break;

                case OnlineHelpPage.CommandLine:
                    subpage = @"CreatingAProfile.htm#CommandLine";
                    break;
                case OnlineHelpPage.EdgeChromiumPreConfiguration: // Edge Chromium Pre Configuration Window
                    subpage = @"Configuring-the-Third-Party-Application.htm#EdgeChromium";
                    break;
            }

            // Plain concatenation: the base ends in "Content/", so subpages must not start with a
            // slash.
            return HELPURL + subpage;
        }

        /// <summary>
        /// Gets app version (xx.0 without the content after xx.0)
        /// </summary>
        /// <returns>The ProgRefVersion string (xx.0 without the content after xx.0)</returns>
        private static string GetAppVersion()
        {
            // Returns the cached value after the first call.
            if (!String.IsNullOrEmpty(appVersion))
            {
                return appVersion;
            }

            // | 1.Major Version | 2.Minor Version | 3.Build | 4.Revision |
            Version assemblyversion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return appVersion = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}.{1}", assemblyversion.Major, assemblyversion.Minor);
        }
    }
}
