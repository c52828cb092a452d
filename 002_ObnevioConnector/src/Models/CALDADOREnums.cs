/*
 * Enumerations shared by the profile model. CALDADORAppDef keeps a scope and a status from the
 * first two in runtime-only properties; since both default to 0, a new definition reads as Unknown
 * scope and Valid status until they are set. Each member of those two carries a
 * CALDADORDescription key string. Step type names map to CALDADORBuiltInStep through
 * BuiltInConstant.Convert.
 */
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Where an application definition was loaded from
    /// </summary>
    internal enum CALDADORAppScope
    {
        [CALDADORDescription("ProfileScope_Unknown")]
        Unknown = 0,
        [CALDADORDescription("ProfileScope_Personal")]
        Personal = 1,
        [CALDADORDescription("ProfileScope_AllUsers")]
        AllUsers = 2,
        [CALDADORDescription("ProfileScope_Custom")]
        Custom = 3,
        [CALDADORDescription("ProfileScope_Command")]
        Command = 4,
    }

    /// <summary>
    /// Validity of an application definition
    /// </summary>
    internal enum CALDADORAppStatus
    {
        [CALDADORDescription("ProfileStatus_Valid")]
        Valid = 0,
        [CALDADORDescription("ProfileStatus_InvalidProfile")]
        InvalidProfile = 1,
        [CALDADORDescription("ProfileStatus_InvalidXML")]
        InvalidXML = 2,
        [CALDADORDescription("ProfileStatus_DuplicateFlowId")]
        DuplicateFlowId = 3,
    }

    /// <summary>
    /// Built in step types
    /// </summary>
    public enum CALDADORBuiltInStep
    {
        /// <summary>
        /// Convert uses case-sensitive Enum.TryParse, so the type "ReadControl" gives ReadControl,
        /// "readcontrol" falls back to Custom, and a numeric string such as "19" gives AssignField;
        /// Convert with format "G" turns a member back into its name.
        /// </summary>
        Input = 0,
        ReadControl = 1,
        Output = 2,
        WriteControl = 3,
        OutputTree = 4,
        OpenLFClient = 5,
        OpenWLUrl = 6,
        OpenWAUrl = 7,
        OpenLFScanning = 8,
        OpenWAScanning = 9,
        OpenDocScanning = 10,
        ReadLFSearch = 11,
        ExecuteProgram = 12,
        OutputControlsFromPoint = 13,
        LoadSystemTokens = 14,
        ImportDoc = 15,
        ImportToWA = 16,
        ImportCurrentDoc = 17,
        OpenWebApp = 18,
        AssignField = 19,
        OcrRegion = 20,
        AssignFieldCurrentDoc = 21,
        AssignFieldThroughWA = 22,
        LoadEntryTokensCurrentDoc = 23,
        SwitchWorkingWindow = 24,
        TakeScreenshot = 25,
        ImportScreenshot = 26,
        StartWorkflowCurrentDoc = 27,
        StartWorkflowOnSearch = 28,
        StartWorkflowAfterOtherAction = 29,
        StartBusinessProcessCurrentDoc = 30,
        StartBusinessProcessOnSearch = 31,
        /// <summary>
        /// Convert returns this for any string it cannot parse; OCRConfirm comes after it with the
        /// value 33.
        /// </summary>
        Custom = 32,
        OCRConfirm = 33,
    }

    /// <summary>
    /// Scan modes
    /// </summary>
    internal enum CALDADORScanMode
    {
        Default = 0,
        Basic = 1,
        Standard = 2,
    }

    /// <summary>
    /// Screenshot capture modes
    /// </summary>
    public enum ScreenshotCaptureMode
    {
        ScreenshotBySelect = 0,
        ScreenshotByWindow = 1,
        ScrollRegion = 2,
        AutoScrolling = 3,
        Browser = 4,
        FullScreen = 5,
    }

    /// <summary>
    /// Chromium-based browsers told apart for their remote-debugging server
    /// </summary>
    public enum CALDADORChromeClients { Undefined, Others, Chrome, EdgeChromium };
}
