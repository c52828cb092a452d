/*
 * Internal contract that creates a flow for a window from its definition, tokens and import files,
 * reporting success as a bool, and exposes and refreshes loaded profiles.
 */
using Obnevio.Connector.Utils;
using System.Collections.Generic;
using Obnevio.Connector.Models;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    internal interface IFlowStatusProvider
    {
        bool CreateFlow(LFCFlowDef flowDef, int hWnd, List<LFCTokenValue> tokens, List<string> importSourceFiles);
        List<LFCProfile> Profiles { get; }
        LFCProfile UpdateCmdProfiles(string filePath, LFCProfile exisingProfile);
    }
}
