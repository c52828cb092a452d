/*
 * Starts the step's business process on every document open in the desktop client. It then records
 * each document as a workflow starting entry so later works of the same flow can use them. With no
 * open document it only informs the user.
 */
using System.Collections.Generic;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Starts the step's business process on the documents open in the desktop client.
    /// </summary>
    internal class StartBusinessProcessOnOpenDoc : BusinessProcessSharedSessionWork, IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.StartBusinessProcessOnOpenDoc");

        public StartBusinessProcessOnOpenDoc(LFCStepDef stepDef) : base(stepDef)
        {
        }

        public string WorkName => Resources.STR_STARTBP_AfterOtherAction;

        public bool Execute(FlowContext context)
        {
            List<CurrentlyOpenDocument> documents = LoadCurrentlyOpenDocuments();
            if (documents.Count == 0)
            {
                context.InvokeOnUIThread(() => MessageBoxUtil.ShowInformation(context.ContextWindow, Resources.STR_ASSIGN_FIELD_NO_OPEN_DOC));
                // Returning true lets the flow go on even though nothing was started.
                return true;
            }
            StartBusinessProcess(context, documents);
            foreach (CurrentlyOpenDocument document in documents)
                context.AddWorkflowStartingEntry(new WfInstanceEntryData { Id = document.DocumentId, Repository = document.RepoName, Server = document.ServerName });
            log.InfoFormat("started on {0} documents", documents.Count);
            return true;
        }
    }
}
