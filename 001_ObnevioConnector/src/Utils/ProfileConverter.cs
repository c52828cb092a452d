using System;
using System.Collections.Generic;
using System.Linq;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Profiles come in two shapes. The wizard holds a connector as one app def with one flow that
    /// may read from several windows: each change of window is a SwitchWorkingWindow step inside
    /// the flow, with the new window's criteria as attributes (ProcessName, Url or WindowTitle,
    /// WindowClass, PreferWeb) and, in step properties that are not stored, whether the user starts
    /// that part (ManuallyRun), the instruction shown then, the id of the flow it was loaded from
    /// and its OCR parameters. Stored and running profiles hold one app def per window instead:
    /// the first app def's flow runs up to the first switch; each later app def matches the
    /// window switched to, its flow starts with the switch step and keeps ManuallyRun,
    /// Instruction and the OCR parameters on the flow. MonitorServiceOptions chains the flows in
    /// app def order (OrderIndex) through NextId, and MonitorService starts each follow-up on its
    /// window.
    /// </summary>
    internal static class ProfileConverter
    {
        /// <summary>
        /// Brings a loaded profile to the stored shape; app defs already in it stay as they are.
        /// </summary>
        public static LFCProfile ConvertProfile(LFCProfile profile)
        {
            profile.ApplicationDefs = profile.ApplicationDefs.SelectMany(a => ConvertAppDef(a)).ToList();
            return profile;
        }

        /// <summary>
        /// Splits an app def of the wizard's shape at every SwitchWorkingWindow step after the
        /// first step: [LoadSystemTokens, ReadControl, Switch(B), ReadControl, OpenWAUrl] gives
        /// A: [LoadSystemTokens, ReadControl] and B: [Switch(B), ReadControl, OpenWAUrl]. The parts
        /// follow the app def's OrderIndex. A follow-up keeps the flow id it was loaded from,
        /// unless that id is empty or already taken (a copy saved under a new id), then it gets a
        /// new one.
        /// </summary>
        public static LFCAppDef[] ConvertAppDef(LFCAppDef appDef)
        {
            List<LFCAppDef> result = new List<LFCAppDef> { appDef };
            if (appDef.Flows.Count != 1)
                return result.ToArray();

            LFCFlowDef flow = appDef.Flows[0];
            HashSet<string> ids = new HashSet<string> { flow.Id };
            for (int i = flow.Steps.Count - 1; i > 0; i--)
            {
                LFCStepDef step = flow.Steps[i];
                if (BuiltInConstant.Convert(step.Type) != LFCBuiltInStep.SwitchWorkingWindow)
                    continue;

                bool.TryParse(GetAttribute(step, BuiltInConstant.PreferWeb), out bool preferWeb);
                string id = string.IsNullOrEmpty(step.LoadedFlowId) || !ids.Add(step.LoadedFlowId) ? Guid.NewGuid().ToString() : step.LoadedFlowId;
                LFCFlowDef partFlow = new LFCFlowDef
                {
                    Id = id,
                    Name = flow.Name,
                    PreferWeb = preferWeb,
                    ManuallyRun = step.ManuallyRun,
                    Instruction = step.Instruction,
                    OcrParameters = step.OcrParameters
                };
                partFlow.Steps.AddRange(flow.Steps.Skip(i));
                flow.Steps.RemoveRange(i, flow.Steps.Count - i);

                LFCAppDef part = new LFCAppDef
                {
                    ProcessName = GetAttribute(step, BuiltInConstant.ProcessName),
                    URL = GetAttribute(step, BuiltInConstant.Url),
                    WindowTitle = GetAttribute(step, BuiltInConstant.WindowTitle),
                    WindowClass = GetAttribute(step, BuiltInConstant.WindowClass),
                    WorkingWindow = step.WorkingWindow,
                    Name = appDef.Name,
                    Scope = appDef.Scope
                };
                part.Flows.Add(partFlow);
                result.Insert(1, part);
            }
            for (int i = 1; i < result.Count; i++)
            {
                result[i].OrderIndex = appDef.OrderIndex + i;
            }
            return result.ToArray();
        }

        /// <summary>
        /// Joins the app defs of a stored profile, in OrderIndex order, into a copy in the wizard's
        /// shape: the follow-up flows' steps are appended to the first flow, and each follow-up's
        /// switch step gets back ManuallyRun, Instruction, the flow id and the OCR parameters.
        /// False when there is no app def, one has no flow, or a follow-up does not start with a
        /// switch step.
        /// </summary>
        public static bool TryConvertAppDefs(List<LFCAppDef> appDefs, out LFCAppDef appDef)
        {
            appDef = null;
            if (appDefs == null || appDefs.Count == 0 || appDefs.Exists(a => a.Flows.Count == 0))
                return false;

            List<LFCAppDef> parts = ObjectCopier.Clone(appDefs).OrderBy(a => a.OrderIndex).ToList();
            LFCFlowDef flow = parts[0].Flows[0];
            foreach (LFCAppDef part in parts.Skip(1))
            {
                LFCFlowDef partFlow = part.Flows[0];
                if (partFlow.Steps.Count == 0 || BuiltInConstant.Convert(partFlow.Steps[0].Type) != LFCBuiltInStep.SwitchWorkingWindow)
                    return false;

                LFCStepDef step = partFlow.Steps[0];
                step.ManuallyRun = partFlow.ManuallyRun;
                step.Instruction = partFlow.Instruction;
                step.LoadedFlowId = partFlow.Id;
                step.OcrParameters = partFlow.OcrParameters;
                step.WorkingWindow = part.WorkingWindow;
                flow.Steps.AddRange(partFlow.Steps);
            }
            appDef = parts[0];
            return true;
        }

        private static string GetAttribute(LFCStepDef step, string name)
        {
            return step.Attributes.Find(a => a.Name == name)?.Value;
        }
    }
}
