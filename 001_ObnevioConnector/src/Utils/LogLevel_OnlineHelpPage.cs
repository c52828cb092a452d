using Obnevio.Connector.Wizard;
using System.Diagnostics;
using System.Windows.Controls;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// This enum includes all log level for Obnevio connector
    /// </summary>
    internal enum LogLevel
    {
        /// <summary>
        /// Setting level at "All" will get all message log
        /// </summary>
        All,
        /// <summary>
        /// Members are not sorted by severity: Error comes before Info and Warn, so ordinal
        /// comparisons are not a severity order.
        /// </summary>
        Debug,
        Error,
        Info,
        Warn,
    }

    /// <summary>
    /// Each member names a help page; new pages should be appended, since
    /// EdgeChromiumPreConfiguration was appended at the end and not next to the other
    /// pre-configuration pages.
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
        EdgeChromiumPreConfiguration
    }
}
