/*
 * Lists the kinds of action a user can set up. Each member carries an LFCDescription string key
 * made of "ActionSubType_" followed by the member's own name, so a renamed member needs its key
 * renamed too. No member has an explicit number, so the compiler numbers them 0 to 22 in the order
 * written.
 */
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// ImportDoc is 0, so it is the default of an unassigned field of this type. Inserting a member
    /// anywhere but the end shifts every later value, which changes any place that stores or
    /// compares these numbers.
    /// </summary>
    public enum LFCActionType
    {
        [LFCDescription("ActionSubType_ImportDoc")]
        ImportDoc,
        [LFCDescription("ActionSubType_ImportToWA")]
        ImportToWA,
        [LFCDescription("ActionSubType_OpenClient")]
        OpenClient,
        [LFCDescription("ActionSubType_OpenWA")]
        OpenWA,
        [LFCDescription("ActionSubType_OpenWL")]
        OpenWL,
        [LFCDescription("ActionSubType_OpenScanning")]
        OpenScanning,
        [LFCDescription("ActionSubType_OpenWAScanning")]
        OpenWAScanning,
        [LFCDescription("ActionSubType_OpenDocScanning")]
        OpenDocScanning,
        [LFCDescription("ActionSubType_RunApp")]
        RunApp,
        [LFCDescription("ActionSubType_OpenWebApp")]
        OpenWebApp,
        [LFCDescription("ActionSubType_AssignFields")]
        AssignFields,
        [LFCDescription("ActionSubType_AssignFieldsThroughWA")]
        AssignFieldsThroughWA,
        [LFCDescription("ActionSubType_AssignFieldsOfCurrentOpenDoc")]
        AssignFieldsOfCurrentOpenDoc,
        [LFCDescription("ActionSubType_ImportCurrentOpenDoc")]
        ImportCurrentOpenDoc,
        [LFCDescription("ActionSubType_PullFromClient")]
        PullFromClient,
        [LFCDescription("ActionSubType_PullFromExternalSource")]
        PullFromExternalSource,
        [LFCDescription("ActionSubType_TakeScreenshotImportDoc")]
        TakeScreenshotImportDoc,
        [LFCDescription("ActionSubType_TakeScreenshotImportToWA")]
        TakeScreenshotImportToWA,
        [LFCDescription("ActionSubType_TakeScreenshotImportCurrentOpenDoc")]
        TakeScreenshotImportCurrentOpenDoc,
        [LFCDescription("ActionSubType_StartWorkflowOnCurrentOpenDoc")]
        StartWorkflowOnCurrentOpenDoc,
        [LFCDescription("ActionSubType_StartWorkflowOnSearchResults")]
        StartWorkflowOnSearchResults,
        [LFCDescription("ActionSubType_StartBusinessProcessOnCurrentOpenDoc")]
        StartBusinessProcessOnCurrentOpenDoc,
        [LFCDescription("ActionSubType_StartBusinessProcessOnSearchResults")]
        StartBusinessProcessOnSearchResults
    }
}
