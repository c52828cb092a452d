/*
 * Runs the step's query and collects the entry ids of the hits. It asks the user to confirm, then
 * starts the business process on them and records each as a workflow starting entry tied to the
 * session's repository and server. An empty query, no hits or a declined prompt each end the work
 * with success and nothing started. Only a missing session reports failure.
 */
using System;
using System.Collections.Generic;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Runs the step's query and, once the user agrees, starts the step's business process on
    /// the hits.
    /// </summary>
    internal class StartBusinessProcessOnSearch : BusinessProcessWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.StartBusinessProcessOnSearch");

        public StartBusinessProcessOnSearch(LFCStepDef stepDef) : base(stepDef)
        {
            Query = WorkflowStarter.Attribute(stepDef, BuiltInConstant.LFQuery);
            Timeout = Convert.ToInt32(WorkflowStarter.Attribute(stepDef, BuiltInConstant.TimeOut));
        }

        public string Query { get; private set; }

        public int Timeout { get; private set; }

        public override string WorkName => Resources.STR_STARTBP_AfterOtherAction;

        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            if (string.IsNullOrEmpty(Query))
            {
                context.InvokeOnUIThread(() => MessageBoxUtil.ShowInformation(context.ContextWindow, Resources.STR_SEARCHRESULT_NOQUERY));
                return true;
            }
            Session session;
            if (!TryGetSession(context, out session, out _, out _))
                return false;
            using (session)
            {
                // The ids are collected and the search and listing disposed before the prompt, so
                // no search stays open while waiting on the user.
                List<int> entryIds = new List<int>();
                using (Search search = new Search(session, new TokenUtility(context, true).SubstituteTokens(Query, true)))
                using (SearchResultListing listing = SearchWithRA(session, context, search, Timeout))
                {
                    for (int row = 1; row <= listing.RowsCount; row++)
                        entryIds.Add((int)listing.GetDatum(row, SystemColumn.EntryId));
                }
                if (entryIds.Count == 0)
                {
                    context.InvokeOnUIThread(() => MessageBoxUtil.ShowInformation(context.ContextWindow, Resources.STR_SEARCHRESULT_NORESULT));
                    return true;
                }
                // The count picks the wording: one hit uses the single text, five hits the plural
                // text filled with the process name and 5.
                string question = string.Format(entryIds.Count > 1 ? Resources.STR_INFO_StartBpOnSearch : Resources.STR_INFO_StartBpOnSearch_Single, BusinessProcessName, entryIds.Count);
                if (!context.InvokeOnUIThread(() => MessageBoxUtil.ShowYesOrNo(context.ContextWindow, question)))
                {
                    log.Info("the user declined");
                    return true;
                }
                StartBusinessProcess(context, session, entryIds);
                // Entries are recorded only after a start that did not throw.
                foreach (int id in entryIds)
                    context.AddWorkflowStartingEntry(new WfInstanceEntryData { Id = id, Repository = session.Repository.Name, Server = session.Repository.ServerName });
            }
            log.Info("end");
            return true;
        }
    }
}
