/*
 * Declares internal enums that name log severities, online help pages, and public or private
 * registry value scope.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.Media;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Values are implicit and run 0 to 4 as listed, so Error (2) is numerically below Warn (4).
    /// </summary>
    internal enum LogLevel
    {
        All,
        Debug,
        Error,
        Info,
        Warn
    }

    /// <summary>
    /// Values are implicit from MainWindow = 0, so inserting a member before the end renumbers
    /// every later page.
    /// </summary>
    internal enum OnlineHelpPage
    {
        MainWindow,
        ActionAndApplication,
        DefineTokens,
        ExternalProgram,
        KeyboardShortcut,
        ChromePreConfiguration,
        JABPreConfiguration,
        FirefoxPreConfiguration,
        SearchRepository,
        ScanningRepository,
        ScanOptions,
        Test,
        TestUtility,
        TokenDialog,
        FieldsPickerDialog,
        AssignFields,
        Import,
        OpenWebsite,
        ButtonPosition,
        WriteData,
        TakeScreenshot,
        RunProcess,
        StartWorkflow,
        StartBusinessProcess,
        ProfileConversion,
        CommandLine,
        EdgeChromiumPreConfiguration,
    }

    internal enum RegistryValueLevel
    {
        Public,
        Private
    }
}
