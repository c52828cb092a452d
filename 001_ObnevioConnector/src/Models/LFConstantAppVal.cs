/*
 * Two internal enums for a profile's scope and its load status, each member tagged with an
 * LFCDescription key of "ProfileScope_" or "ProfileStatus_" plus its name.
 */
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Models
{
    internal enum LFCAppScope
    {
        [LFCDescription("ProfileScope_Unknown")]
        Unknown,
        [LFCDescription("ProfileScope_Personal")]
        Personal,
        [LFCDescription("ProfileScope_AllUsers")]
        AllUsers,
        [LFCDescription("ProfileScope_Custom")]
        Custom,
        [LFCDescription("ProfileScope_Command")]
        Command
    }

    /// <summary>
    /// Valid is 0, so a status left unset reads as Valid rather than as one of the failures.
    /// </summary>
    internal enum LFCAppStatus
    {
        [LFCDescription("ProfileStatus_Valid")]
        Valid,
        [LFCDescription("ProfileStatus_InvalidProfile")]
        InvalidProfile,
        [LFCDescription("ProfileStatus_InvalidXML")]
        InvalidXML,
        [LFCDescription("ProfileStatus_DuplicateFlowId")]
        DuplicateFlowId,
    }

}
