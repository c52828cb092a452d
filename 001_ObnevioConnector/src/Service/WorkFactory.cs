/*
 * Maps flow step definitions to executable work objects. CreatePreWork returns a single
 * LoadWindowTokens work and CreatePostWork returns an empty array. CreateWork converts the step's
 * Type string through BuiltInConstant.Convert and builds one work per recognised step type,
 * handing the step definition to that work's constructor. Several step types share a work class,
 * differing only in a constructor flag.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Service.Works;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Factory class for instantiating different work instance per definition
    /// </summary>
    public sealed class WorkFactory
    {
        /// <summary>
        /// Every flow gets the same single pre-step, LoadWindowTokens, built fresh on each call.
        /// </summary>
        public static IWork[] CreatePreWork(FlowContext context, LFCFlowDef flowDef)
        {
            List<IWork> pre = new List<IWork>();
            pre.Add(new LoadWindowTokens());

            return pre.ToArray();
        }

        /// <summary>
        /// Each recognised step yields a one-element array; an empty array comes back only for a
        /// null definition or for read and OCR steps whose Elements is null, so callers must handle
        /// getting zero works.
        /// </summary>
        public static IWork[] CreateWork(FlowContext context, LFCStepDef workerDef)
        {
            if (workerDef == null)
                return new IWork[0];

            IWork[] result = null;
            // Any converted value not listed below reaches default and throws
            // UNEXPECTED_SYSTEM_ERROR instead of returning no work.
            switch (BuiltInConstant.Convert(workerDef.Type))
            {
                case LFCBuiltInStep.LoadSystemTokens:
                    result = new IWork[] { new LoadSystemTokens(workerDef) };
                    break;
                case LFCBuiltInStep.Output:
                    result = new IWork[] { new OutputTokens(workerDef) };
                    break;
                // Several step names map to differently named classes: WriteControl to
                // PushDataToControl, ImportDoc to ImportToClient, AssignField to
                // AssignTemplateFields and StartBusinessProcessCurrentDoc to
                // StartBusinessProcessOnOpenDoc; trace a step through this switch rather than by
                // name.
                case LFCBuiltInStep.WriteControl:
                    result = new IWork[] { new PushDataToControl(workerDef) };
                    break;
                case LFCBuiltInStep.Input:
                    result = new IWork[] { new InputTokens(workerDef) };
                    break;
                // Control reads and the two OCR step types share GrabControlAdaptor; the second
                // argument is false here and true for the OCR cases, which is the only difference
                // in how they are built.
                case LFCBuiltInStep.ReadControl:
                    if (workerDef.Elements == null)
                        return new IWork[0];
                    result = new IWork[] { new GrabControlAdaptor(workerDef, false) };
                    break;
                // OCRConfirm falls through into the OcrRegion case, so both produce identical
                // work.
                case LFCBuiltInStep.OCRConfirm: // the other name of an OCR read
                case LFCBuiltInStep.OcrRegion:
                    if (workerDef.Elements == null)
                        return new IWork[0];
                    result = new IWork[] { new GrabControlAdaptor(workerDef, true) };
                    break;
                case LFCBuiltInStep.OutputTree:
                    result = new IWork[] { new OutputControlTree(workerDef) };
                    break;
                case LFCBuiltInStep.OpenWAUrl:
                    result = new IWork[] { new OpenWAUrl(workerDef) };
                    break;
                case LFCBuiltInStep.OpenWLUrl:
                    result = new IWork[] { new OpenWLUrl(workerDef) };
                    break;
                case LFCBuiltInStep.OpenLFClient:
                    result = new IWork[] { new OpenLFClient(workerDef) };
                    break;
                case LFCBuiltInStep.OpenLFScanning:
                    result = new IWork[] { new OpenLFScanning(workerDef) };
                    break;
                case LFCBuiltInStep.OpenWAScanning:
                    result = new IWork[] { new OpenWAScanning(workerDef) };
                    break;
                case LFCBuiltInStep.OpenDocScanning:
                    result = new IWork[] { new OpenDocScanning(workerDef) };
                    break;
                case LFCBuiltInStep.ReadLFSearch:
                    result = new IWork[] { new ReadLFSearch(workerDef) };
                    break;
                case LFCBuiltInStep.ExecuteProgram:
                    result = new IWork[] { new ExecuteProgram(workerDef) };
                    break;
                case LFCBuiltInStep.ImportDoc:
                    result = new IWork[] { new ImportToClient(workerDef) };
                    break;
                case LFCBuiltInStep.ImportToWA:
                    result = new IWork[] { new ImportToWA(workerDef) };
                    break;
                case LFCBuiltInStep.OutputControlsFromPoint:
                    result = new IWork[] { new OutputControlsFromPoint(workerDef) };
                    break;
                case LFCBuiltInStep.OpenWebApp:
                    result = new IWork[] { new OpenWebApp(workerDef) };
                    break;
                case LFCBuiltInStep.AssignField:
                    result = new IWork[] { new AssignTemplateFields(workerDef) };
                    break;
                case LFCBuiltInStep.AssignFieldCurrentDoc:
                    result = new IWork[] { new AssignTemplateFieldsCurrentDoc(workerDef) };
                    break;
                case LFCBuiltInStep.AssignFieldThroughWA:
                    result = new IWork[] { new AssignTemplateFieldsThroughWA(workerDef) };
                    break;
                case LFCBuiltInStep.ImportCurrentDoc:
                    result = new IWork[] { new ImportToCurrentDoc(workerDef) };
                    break;
                case LFCBuiltInStep.LoadEntryTokensCurrentDoc:
                    result = new IWork[] { new LoadEntryTokensCurrentDoc(workerDef) };
                    break;
                case LFCBuiltInStep.SwitchWorkingWindow:
                    result = new IWork[] { new SwitchWorkingWindow(workerDef) };
                    break;
                case LFCBuiltInStep.TakeScreenshot:
                    result = new IWork[] { new TakeScreenshot(workerDef) };
                    break;
                case LFCBuiltInStep.ImportScreenshot:
                    result = new IWork[] { new ImportScreenshot(workerDef) };
                    break;
                case LFCBuiltInStep.StartWorkflowCurrentDoc:
                    result = new IWork[] { new StartWorkflowCurrentDoc(workerDef) };
                    break;
                case LFCBuiltInStep.StartWorkflowOnSearch:
                    result = new IWork[] { new StartWorkflowOnSearch(workerDef) };
                    break;
                case LFCBuiltInStep.StartWorkflowAfterOtherAction:
                    result = new IWork[] { new StartWorkflowAfterOtherAction(workerDef) };
                    break;
                case LFCBuiltInStep.StartBusinessProcessCurrentDoc:
                    result = new IWork[] { new StartBusinessProcessOnOpenDoc(workerDef) };
                    break;
                case LFCBuiltInStep.StartBusinessProcessOnSearch:
                    result = new IWork[] { new StartBusinessProcessOnSearch(workerDef) };
                    break;
                // Throwing here makes a flow with an unsupported step fail when its works are
                // created, rather than run with that step missing.
                default:
                    throw new LFCServiceException(LFCServiceErrors.UNEXPECTED_SYSTEM_ERROR);
            }
            return result;
        }

        /// <summary>
        /// Returns a new empty array on each call; post-steps would be added to this list before
        /// ToArray.
        /// </summary>
        public static IWork[] CreatePostWork(FlowContext context)
        {
            List<IWork> post = new List<IWork>();

            return post.ToArray();
        }
    }
}
