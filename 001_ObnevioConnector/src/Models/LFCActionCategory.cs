/*
 * Lists the action categories, each tagged through LFCDescription with a string key built as
 * ActionType_ plus the member name.
 */
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Values come from declaration order, from AssignFields = 0 to StartBusinessProcess = 9, so
    /// reordering or inserting members changes any stored numbers.
    /// </summary>
    public enum LFCActionCategory
    {
        [LFCDescription("ActionType_AssignFields")]
        AssignFields,
        [LFCDescription("ActionType_ImportDoc")]
        ImportDoc,
        [LFCDescription("ActionType_OpenWebApp")]
        OpenWebApp,
        [LFCDescription("ActionType_RunApp")]
        RunApp,
        [LFCDescription("ActionType_Scan")]
        Scan,
        [LFCDescription("ActionType_Search")]
        Search,
        [LFCDescription("ActionType_Pull")]
        Pull,
        [LFCDescription("ActionType_TakeScreenshot")]
        TakeScreenshot,
        [LFCDescription("ActionType_StartWorkflow")]
        StartWorkflow,
        [LFCDescription("ActionType_StartBusinessProcess")]
        StartBusinessProcess
    }
}
