using System;
using System.Collections.Generic;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The command line's run of one flow: the flow of a profile file (/rpp), else a loaded flow by id (/rpi), else by
    /// name (/rpn), started without a window with the tokens of /tn /tv /tp /tt and the /tff file and the files of
    /// /importfile.
    /// </summary>
    internal static class CmdLauncher
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.CmdLauncher");

        /// <summary>
        /// Null when no run is asked for or the flow was handed to the provider; else the text to show the user.
        /// </summary>
        public static string Run(MonitorServiceOptions options, IFlowStatusProvider provider)
        {
            LFCFlowDef flow = null;
            if (!String.IsNullOrEmpty(options.RunProfileFromPath))
            {
                LFCAppDef appDef = provider.UpdateCmdProfiles(options.RunProfileFromPath, null).ApplicationDefs[0];
                if (appDef.Valid != LFCAppStatus.Valid)
                    return LFCDialogRes.Error_CmdLaunch_FlowNotFound_Path;
                flow = appDef.Flows[0];
            }
            else if (!String.IsNullOrEmpty(options.RunProfileFromId) || !String.IsNullOrEmpty(options.RunProfileFromName))
            {
                foreach (LFCProfile profile in provider.Profiles)
                    foreach (LFCAppDef appDef in profile.ApplicationDefs)
                        if (appDef.Valid == LFCAppStatus.Valid)
                            flow = flow ?? appDef.Flows.Find(f => String.IsNullOrEmpty(options.RunProfileFromId) ? f.Name == options.RunProfileFromName : f.Id == options.RunProfileFromId);
                if (flow == null)
                    return LFCDialogRes.Error_CmdLaunch_FlowNotFound_Id;
            }
            else
                return null;

            List<LFCTokenValue> tokens;
            try
            {
                tokens = GetTokens(options);
            }
            catch (Exception ex)
            {
                log.Error("cannot load the command line's tokens", ex);
                return LFCDialogRes.Error_CmdLaunch_FailLoadTokens;
            }
            log.InfoFormat("command line runs flow {0}", flow.Id);
            provider.CreateFlow(flow, -1, tokens, options.ImportSourceFiles);
            return null;
        }

        /// <summary>
        /// The tokens of the /tff file (as the Output step writes them), then the command line's: a /tn token takes
        /// its values from /tv, and its pattern and type from /tp and /tt, else from the file's token of that name
        /// ("X" or "%(X)"), whose place it takes.
        /// </summary>
        private static List<LFCTokenValue> GetTokens(MonitorServiceOptions options)
        {
            Dictionary<string, LFCTokenValue> tokens = new Dictionary<string, LFCTokenValue>();
            if (!String.IsNullOrEmpty(options.ExternalTokenFile))
            {
                LFCInputOutput file = (LFCInputOutput)LFCSerializer.Deserialize(options.ExternalTokenFile, typeof(LFCInputOutput));
                foreach (LFCTokenValue token in file.TokenValues)
                    tokens[token.Name] = token;
            }
            foreach (LFCExternalToken external in options.InputTokens.Values)
            {
                LFCTokenValue defined;
                if (!tokens.TryGetValue(String.Format("%({0})", external.TokenName), out defined))
                    tokens.TryGetValue(external.TokenName, out defined);
                LFCTokenValue token = new LFCTokenValue { Name = defined?.Name ?? external.TokenName, Value = external.TokenValue, Pattern = external.Pattern ?? defined?.Pattern };
                token.Type = external.Type != null ? (LFCTokenType)Enum.Parse(typeof(LFCTokenType), external.Type, true) : defined?.Type ?? LFCTokenType.String;
                tokens[token.Name] = token;
            }
            return new List<LFCTokenValue>(tokens.Values);
        }
    }
}
