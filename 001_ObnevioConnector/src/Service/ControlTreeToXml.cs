/*
 * Runs the analysis step of a flow, turning the working window's UI Automation tree into an
 * XmlDocument stored in the FlowContext. Execute first checks for a stored tree for the window
 * handle, then picks an analysis mode and lets ControlTreeConverter classify the window and choose
 * the element to walk. It seeds the tracker with the Condition XPaths of every ReadControl step
 * and converts the tree. Chrome trees with no content under a Document node are rebuilt once
 * before the result is saved.
 */
using System;
using System.Windows.Automation;
using System.Xml;
using Obnevio.Connector.Models;

using Obnevio.Connector.Utils;
using System.Collections.Generic;

namespace Obnevio.Connector.Service
{
    public class ControlTreeToXml:IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ControlTreeToXml");

        private CALDADORFlowDef _flowDef;
        /// <summary>
        /// Native window handle stored as an int. Zero means no window was chosen and makes Execute
        /// throw WindowNotSpecified.
        /// </summary>
        private int _workingWindowHandle;



        #region constructor
        public ControlTreeToXml(CALDADORFlowDef flowDef, int hwnd)
        {
            _flowDef = flowDef;
            _workingWindowHandle = hwnd;
        }
        #endregion


    

        #region IWork Members

        /// <summary>
        /// Step name
        /// </summary>
        public string WorkName
        {
            get { return Properties.Resources.STR_ANALYZING_APP; }
        }
        /// <summary>
        /// Execute this work
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public bool Execute(FlowContext context)
        {
            log.Info("start");
            if (_workingWindowHandle == 0) throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowNotSpecified);
            log.InfoFormat("working window {0}", _workingWindowHandle);
            // Returns early when a tree for this handle is already stored, so that tree is reused
            // rather than rebuilt.
            if (context.IsControlTreeExist(_workingWindowHandle))
            {
                log.Info("control tree already exists.");
                return true;
            }
            XmlDocument xmlDoc = null;
            ControlTreeConverter converter = new ControlTreeConverter(true);
            // The walk stops once the context reports forced termination. The partial tree is
            // still stored.
            converter.OnProcessingControl += () => !context.IsForceTerminated;
            CALDADORWindowType controlType =
                converter.RetrieveWindowType(new IntPtr(_workingWindowHandle));
            AnalystMode  analyser=  context.PreferWeb?AnalystMode.PreferWeb:AnalystMode.Automation;

            // Firefox windows fall back to Automation mode for flow definitions where
            // ProfileUtil.IsProfile90Or91 returns true for the version.
            if (controlType == CALDADORWindowType.Mozilla && analyser==AnalystMode.PreferWeb && ProfileUtil.IsProfile90Or91(_flowDef.Version)) {
                 analyser=AnalystMode.Automation;
            }
            ControlTreeContext treeContext = converter.PreProcessingRoot(new IntPtr(_workingWindowHandle),analyser);
            // The tracker is initialized before the converter walks the tree, because the walk
            // reports each control to it.
            treeContext.Tracker.Initilize(CollectXPaths(), null);
            context.BrowserUrl = treeContext.BrowserUrl;
            context.WorkingWindowType = treeContext.WindowType;
            xmlDoc = converter.Execute(treeContext.AnalyzeRoot, treeContext);


            if (treeContext.WindowType == CALDADORWindowType.Chrome)
            {
                // An element named Document anywhere in the tree counts. When none exists, or it
                // has no children, the window is preprocessed and converted a second time, and
                // that second result is kept even if still empty.
                XmlNode outerBody = xmlDoc.SelectSingleNode("//Document");
                if (outerBody == null || outerBody.ChildNodes.Count == 0)
                {
                    //may generate incomplete tree, regenerate
                    treeContext = converter.PreProcessingRoot(new IntPtr(_workingWindowHandle), analyser);
                    treeContext.Tracker.Initilize(CollectXPaths(), null);
                    xmlDoc = converter.Execute(treeContext.AnalyzeRoot, treeContext);
                }
            }
            AutomationUIUtil.GCCollect(true);

            context.SetControlTree(xmlDoc);
            log.Info("end");
            return true;
        }

        /// <summary>
        /// Gathers the Condition attribute values of every ReadControl step in step order.
        /// Duplicates are kept, and the result is an empty array when there are none.
        /// </summary>
        private string[] CollectXPaths()
        {
            List<string> list = new List<string>();
            foreach (CALDADORStepDef step in _flowDef.Steps)
            {
                if (BuiltInConstant.Convert(step.Type) == CALDADORBuiltInStep.ReadControl)
                {
                    foreach (CALDADORElementDef element in step.Elements)
                    {
                        foreach (CALDADORAttributeDef attr in element.Attributes)
                        {
                            if (attr.Name == BuiltInConstant.Condition)
                                list.Add(attr.Value);
                        }
                    }
                }
            }
            return list.ToArray();
        }

        #endregion
    }
}
