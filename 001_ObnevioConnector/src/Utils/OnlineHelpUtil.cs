/*
 * Turns a help-page enum value into an address under a fixed documentation root and opens it
 * through UrlUtils.OpenUri. ConstructHelpUrl is internal, so the address can be built without
 * opening a browser. Each page maps to a file name, optionally with an anchor. That string is
 * appended to the root, for example Test gives the root plus "CreatingAProfile.htm#Test".
 * GetAppVersion formats the executing assembly's major and minor version once and caches it in a
 * static field.
 */
namespace Obnevio.Connector.Utils
{
    using System;
    using System.Globalization;
    using System.Reflection;

    internal class OnlineHelpUtil
    {
        /// <summary>
        /// Page strings are joined to this by plain concatenation, so the root must keep its
        /// trailing slash.
        /// </summary>
        private const string HELPURL = "https://docs.example/documentation/11/administration/en-us/Default.htm#../Subsystems/Connector/Content/";

        public static void OpenHelp(OnlineHelpPage page)
        {
            string helpUrl = ConstructHelpUrl(page);
            UrlUtils.OpenUri(helpUrl);
        }

        internal static string ConstructHelpUrl(OnlineHelpPage page)
        {
            // Any enum value without a case keeps this empty string, so the result is just the
            // root address.
            string pageString = "";
            switch (page)
            {
                case OnlineHelpPage.MainWindow:
                    pageString = "CreatingAProfile.htm";
                    break;
                case OnlineHelpPage.ActionAndApplication:
                    pageString = "CreatingAProfile.htm#Createprofile";
                    break;
                case OnlineHelpPage.DefineTokens:
                    pageString = "CreatingAProfile.htm#Getinformation";
                    break;
                case OnlineHelpPage.ExternalProgram:
                    pageString = "CreatingAProfile.htm#LaunchanotherApplication";
                    break;
                // KeyboardShortcut and ButtonPosition both lead to the same "RunningtheProfile"
                // anchor.
                case OnlineHelpPage.KeyboardShortcut:
                    pageString = "CreatingAProfile.htm#RunningtheProfile";
                    break;
                case OnlineHelpPage.Test:
                    pageString = "CreatingAProfile.htm#Test";
                    break;
                // The pre-configuration pages for Chrome, Java, Firefox and Edge share one page
                // and differ only in anchor.
                case OnlineHelpPage.ChromePreConfiguration:
                    pageString = "Configuring-the-Third-Party-Application.htm#Chrome";
                    break;
                case OnlineHelpPage.JABPreConfiguration:
                    pageString = "Configuring-the-Third-Party-Application.htm#Java-basedapplications";
                    break;
                case OnlineHelpPage.FirefoxPreConfiguration:
                    pageString = "Configuring-the-Third-Party-Application.htm#Firefox";
                    break;
                case OnlineHelpPage.SearchRepository:
                    pageString = "CreatingAProfile.htm#SearchforDocuments";
                    break;
                case OnlineHelpPage.ScanningRepository:
                    pageString = "CreatingAProfile.htm#ScanDocumentsorPages";
                    break;
                // ScanOptions shares its anchor with ScanningRepository.
                case OnlineHelpPage.ScanOptions:
                    pageString = "CreatingAProfile.htm#ScanDocumentsorPages";
                    break;
                case OnlineHelpPage.TestUtility:
                    pageString = "TestUtility.htm";
                    break;
                case OnlineHelpPage.TokenDialog:
                    pageString = "Tokens.htm";
                    break;
                case OnlineHelpPage.FieldsPickerDialog:
                    pageString = "FieldsPickerDialog.htm";
                    break;
                case OnlineHelpPage.AssignFields:
                    pageString = "CreatingAProfile.htm#AssignTemplatesandFieldstoSearchResultsortheCurrentlyOpenObnevioDocument";
                    break;
                case OnlineHelpPage.Import:
                    pageString = "CreatingAProfile.htm#ImportDocumentsorPages";
                    break;
                case OnlineHelpPage.OpenWebsite:
                    pageString = "CreatingAProfile.htm#LaunchaWebsite";
                    break;
                case OnlineHelpPage.ButtonPosition:
                    pageString = "CreatingAProfile.htm#RunningtheProfile";
                    break;
                case OnlineHelpPage.WriteData:
                    pageString = "CreatingAProfile.htm#WriteDatatoanApplication";
                    break;
                case OnlineHelpPage.TakeScreenshot:
                    pageString = "CreatingAProfile.htm#TakeaScreenshot";
                    break;
                case OnlineHelpPage.RunProcess:
                    pageString = "CreatingAProfile.htm#RunProcess";
                    break;
                case OnlineHelpPage.StartWorkflow:
                    pageString = "CreatingAProfile.htm#StartWorkflow";
                    break;
                case OnlineHelpPage.StartBusinessProcess:
                    pageString = "CreatingAProfile.htm#StartWorkflowBusinessProcess";
                    break;
                case OnlineHelpPage.ProfileConversion:
                    // This is the only entry that leaves the profile-creation pages for the
                    // installation page.
                    pageString = "Installation.htm#UpdatingProfilesfromPreviousVersions";
                    break;
                case OnlineHelpPage.CommandLine:
                    pageString = "CreatingAProfile.htm#CommandLine";
                    break;
                case OnlineHelpPage.EdgeChromiumPreConfiguration:
                    pageString = "Configuring-the-Third-Party-Application.htm#EdgeChromium";
                    break;
            }
            // No encoding or separator is added, so each page string must already be a valid
            // relative address fragment.
            return HELPURL + pageString;
        }

        private static string GetAppVersion()
        {
            // The empty string marks "not computed yet". Any non-empty value is returned from the
            // cache.
            if (!string.IsNullOrEmpty(appVersion))
                return appVersion;

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return appVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", version.Major, version.Minor);
        }

        private static string appVersion = "";
    }
}
