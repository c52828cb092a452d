/*
 * Names the built-in steps a flow can be made of, with no attributes and no explicit numbers, so
 * Input is 0 and the default.
 */
namespace Obnevio.Connector.Models
{
    public enum LFCBuiltInStep
    {
        Input,
        ReadControl,
        Output,
        WriteControl,
        OutputTree,
        OpenLFClient,
        OpenWLUrl,
        OpenWAUrl,
        OpenLFScanning,
        OpenWAScanning,
        OpenDocScanning,
        ReadLFSearch,
        ExecuteProgram,
        OutputControlsFromPoint,
        LoadSystemTokens,
        ImportDoc,
        ImportToWA,
        ImportCurrentDoc,
        OpenWebApp,
        AssignField,
        OcrRegion,
        AssignFieldCurrentDoc,
        AssignFieldThroughWA,
        LoadEntryTokensCurrentDoc,
        SwitchWorkingWindow,
        TakeScreenshot,
        ImportScreenshot,
        StartWorkflowCurrentDoc,
        StartWorkflowOnSearch,
        StartWorkflowAfterOtherAction,
        StartBusinessProcessCurrentDoc,
        StartBusinessProcessOnSearch,
        /// <summary>
        /// Custom is 32 only while it stays thirty-third; a member added before it moves it.
        /// </summary>
        Custom
    }
}
