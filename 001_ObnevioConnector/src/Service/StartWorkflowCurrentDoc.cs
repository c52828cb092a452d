/*
 * Gathers starting entries in three ways: documents open in the desktop client, hits of the step's
 * query, or entries recorded by earlier works. It hands them to WorkflowStarter.Start, which reads
 * the workflow URL, name, entry origin and parameter mappings from the step and starts the
 * workflow through a WorkflowClient. StartWorkflowAfterOtherAction depends on earlier works having
 * called AddWorkflowStartingEntry on the same context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Starts the step's workflow (WorkflowUrl, WorkflowName, parameters) on starting entries;
    /// StartingEntryOrigin None starts it without entries.
    /// </summary>
    internal static class WorkflowStarter
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.WorkflowStarter");

        public static void Start(FlowContext context, LFCStepDef stepDef, List<WfInstanceEntryData> entries)
        {
            string url = Attribute(stepDef, BuiltInConstant.WorkflowUrl);
            string name = Attribute(stepDef, BuiltInConstant.WorkflowName);
            // The URL is checked before the name, so a step missing both reports server not found.
            if (string.IsNullOrEmpty(url))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WorkflowServerNotFound);
            if (string.IsNullOrEmpty(name))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotConfig);
            string origin = Attribute(stepDef, BuiltInConstant.StartingEntryOrigin);
            // Origin None swaps in a new empty list, leaving the caller's list untouched. A
            // non-numeric origin throws here.
            if (!string.IsNullOrEmpty(origin) && (StartingEntrySource)Convert.ToInt32(origin) == StartingEntrySource.None)
                entries = new List<WfInstanceEntryData>();
            // Only elements named as parameter mappings supply workflow parameters.
            var parameters = BusinessProcessWork.GetParameterValues(context, stepDef.Elements.FindAll(e => e.Name == BuiltInConstant.WFParameterMapping));
            try
            {
                // A new client is created for each start and disposed right after it.
                using (WorkflowClient client = new WorkflowClient(url))
                    client.StartWorkflow(name, entries, parameters);
            }
            catch (WfException e)
            {
                // Any workflow client error is reported as business process not found, carrying
                // the workflow name and the original exception.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotFound, e, name);
            }
            log.InfoFormat("workflow {0} started on {1} entries", name, entries.Count);
            // The balloon appears only after the start returned without error.
            context.ShowBalloonNotification(LFCDialogRes.SummaryMsg_StartWorkflow);
        }

        internal static string Attribute(LFCStepDef stepDef, string name)
        {
            LFCAttributeDef attribute = stepDef.Attributes.Find(a => a.Name == name);
            // The first attribute with that name wins. A missing attribute gives null, which
            // callers treat as not configured.
            return attribute == null ? null : attribute.Value;
        }
    }

    /// <summary>
    /// Starts the workflow on the documents open in the desktop client.
    /// </summary>
    internal class StartWorkflowCurrentDoc : BusinessProcessSharedSessionWork, IWork
    {
        private readonly LFCStepDef _stepDef;

        public StartWorkflowCurrentDoc(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
        }

        public string WorkName => Resources.STR_STARTING_WORKFLOW;

        public bool Execute(FlowContext context)
        {
            // With no open document an empty list is passed, so the workflow still starts without
            // entries and the user is not told.
            WorkflowStarter.Start(context, _stepDef, LoadCurrentlyOpenDocuments()
                .Select(d => new WfInstanceEntryData { Id = d.DocumentId, Repository = d.RepoName, Server = d.ServerName }).ToList());
            return true;
        }
    }

    /// <summary>
    /// Starts the workflow on the hits of the step's query.
    /// </summary>
    internal class StartWorkflowOnSearch : BusinessProcessWork
    {
        private readonly LFCStepDef _stepDef;

        public StartWorkflowOnSearch(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
        }

        public override string WorkName => Resources.STR_STARTING_WORKFLOW;

        public override bool Execute(FlowContext context)
        {
            Session session;
            if (!TryGetSession(context, out session, out _, out _))
                return false;
            List<WfInstanceEntryData> entries = new List<WfInstanceEntryData>();
            using (session)
            using (Search search = new Search(session, new TokenUtility(context, true).SubstituteTokens(WorkflowStarter.Attribute(_stepDef, BuiltInConstant.LFQuery), true)))
            using (SearchResultListing listing = SearchWithRA(session, context, search, 0))
            {
                // Every hit becomes an entry in the session's repository and server.
                for (int row = 1; row <= listing.RowsCount; row++)
                    entries.Add(new WfInstanceEntryData { Id = (int)listing.GetDatum(row, SystemColumn.EntryId), Repository = session.Repository.Name, Server = session.Repository.ServerName });
            }
            // No hits means the user is told and no workflow is started.
            if (entries.Count == 0)
            {
                context.InvokeOnUIThread(() => MessageBoxUtil.ShowInformation(context.ContextWindow, Resources.STR_SEARCHRESULT_NORESULT));
                return true;
            }
            WorkflowStarter.Start(context, _stepDef, entries);
            return true;
        }
    }

    /// <summary>
    /// Starts the workflow on the entries the earlier works of the flow recorded, after asking
    /// when they asked for it (ShowWorkflowConfirmDialog).
    /// </summary>
    internal class StartWorkflowAfterOtherAction : IWork
    {
        private readonly LFCStepDef _stepDef;

        public StartWorkflowAfterOtherAction(LFCStepDef stepDef)
        {
            _stepDef = stepDef;
        }

        public string WorkName => Resources.STR_STARTING_WORKFLOW;

        public bool Execute(FlowContext context)
        {
            List<WfInstanceEntryData> entries = context.GetWorkflowStartingEntries();
            // Without the confirm flag the workflow starts at once. A declined prompt still
            // returns true, so the flow is not treated as failed.
            if (context.ShowWorkflowConfirmDialog)
            {
                // The count shown can be 0 when no earlier work recorded entries.
                string question = string.Format(Resources.STR_INFO_StartWorkflow, WorkflowStarter.Attribute(_stepDef, BuiltInConstant.WorkflowName), entries.Count);
                if (!context.InvokeOnUIThread(() => MessageBoxUtil.ShowYesOrNo(context.ConfirmDialogOwnerHwnd, question)))
                    return true;
            }
            WorkflowStarter.Start(context, _stepDef, entries);
            return true;
        }
    }
}
