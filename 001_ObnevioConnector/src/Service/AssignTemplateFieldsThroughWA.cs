/*
 * Runs a repository search built from a step's query, lets the user confirm the hits in a dialog,
 * then assigns a template and field values to every hit through a web access session. The
 * constructor copies the step's attributes into properties once, and Execute reads them as it
 * moves through search, confirmation, per-entry assignment, result reporting and an optional
 * business process start. Each entry goes to its own AssignFieldsThroughWA together with the
 * shared session, repository, token utility and step definition. Failures are gathered in an error
 * dialog that is created only when the first entry fails.
 */
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service.LogicalExpression;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;
using LFC.Workflow.ClientLib;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace Obnevio.Connector.Service
{
    using WebAccess = Obnevio.WebAccess.ClientLib.WebAccess;

    /// <summary>
    /// Holds one search hit's name, template and path for the confirmation dialog; Execute builds a
    /// list of these from only the first hits.
    /// </summary>
    public class SearchResultCollection
    {
        public string Name { get; set; }

        public string Template { get; set; }

        public string Path { get; set; }

        public SearchResultCollection(string name, string template, string path)
        {
            Name = name;
            Template = template;
            Path = path;
        }
    }

    /// <summary>
    /// Repository, TryGetSession, BusinessProcessName and StartBusinessProcess are not declared
    /// here, so they come from the base class.
    /// </summary>
    internal class AssignTemplateFieldsThroughWA : Service.BusinessProcessWorkWithWA
    {
        /// <summary>
        /// Kept so it can be passed to every per-entry AssignFieldsThroughWA.Run call.
        /// </summary>
        private readonly LFCStepDef _stepDef;

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.AssignTemplateFieldsThroughWA");

        public AssignTemplateFieldsThroughWA(LFCStepDef stepDef)
            : base(stepDef)
        {
            _stepDef = stepDef;
            // Attributes with other names are ignored, and if a name appears twice the later value
            // wins. A value that is not a valid boolean or integer makes Convert throw here, so a
            // malformed step fails when it is built rather than when it runs.
            foreach (LFCAttributeDef attr in stepDef.Attributes)
            {
                // An attribute that is absent leaves its property at the default: null for the
                // strings, false for the flags, zero for Timeout and the enum's zero value for the
                // mode. The integer cast to AssignTemplateMode does not check the range.
                if (attr.Name == BuiltInConstant.LFQuery)
                    Query = attr.Value;
                else if (attr.Name == BuiltInConstant.FirstOnly)
                    FirstOnly = Convert.ToBoolean(attr.Value);
                else if (attr.Name == BuiltInConstant.AssignTemplateMode)
                    AssignTemplateValue = (AssignTemplateMode)Convert.ToInt32(attr.Value);
                else if (attr.Name == BuiltInConstant.RemoveOldFields)
                    RemoveOldFields = Convert.ToBoolean(attr.Value);
                else if (attr.Name == BuiltInConstant.NewTemplate)
                    NewTemplate = attr.Value;
                else if (attr.Name == BuiltInConstant.TimeOut)
                    Timeout = Convert.ToInt32(attr.Value);
            }
        }

        public int Timeout { get; private set; }

        public string Query { get; private set; }

        public bool FirstOnly { get; private set; }

        /// <summary>
        /// May contain tokens, which Execute substitutes for each entry; a null value is treated as
        /// an empty string there.
        /// </summary>
        public string NewTemplate { get; private set; }

        public bool RemoveOldFields { get; private set; }

        public AssignTemplateMode AssignTemplateValue { get; private set; }

        public override string WorkName
        {
            get
            {
                return Properties.Resources.STR_ASSIGN_FIELDS_PART1;
            }
        }

        /// <summary>
        /// Returns true on every path that does not throw, including an empty query, no hits, user
        /// cancellation and a failed connection. A forced termination or a missing right surfaces
        /// as LFCServiceException.
        /// </summary>
        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            WebAccess.WebAccessClientLib lfcSession = null;
            bool continueWork = true;

            // When no session is obtained, the step only logs the failure and still reports
            // success.
            if (TryGetSession(context, out lfcSession))
            {
                // The session is disposed when this block exits, including the early returns for
                // cancellation, so the business process start has to stay inside it.
                using (lfcSession)
                {
                    // Checked before searching, so an account without the assign-template right
                    // gets an error and no search runs.
                    if (!lfcSession.HasFeatureRight(WebAccess.FeatureRights.CanAssignTemplate))
                    {
                        throw new LFCServiceException(CALDADORServiceErrorCode.NoSearchRight);
                    }
                    if (!string.IsNullOrEmpty(Query))
                    {
                        // Used only to resolve the query. A second TokenUtility built without
                        // skipSearch resolves the template names after the user confirms.
                        TokenUtility tu = new TokenUtility(context, skipSearch: true);

                        string srchQuery = tu.SubstituteTokens(Query, substituteTokenIfTypeIsNotString: true);

                        log.Debug("waiting for the search finished");

                        // The full array of hits is kept and processed later, not just the part
                        // that is displayed.
                        WebAccess.ConnectorSearchResult[] searchResult = lfcSession.GetConnectorSearchResults(srchQuery);

                        log.Debug("searching completed");

                        // With no hits the user is only informed, and the step ends normally.
                        if (searchResult.Length == 0)
                        {
                            context.InvokeOnUIThread(() =>
                            {
                                MessageBoxUtil.ShowInformation(context.ContextWindow, Properties.Resources.STR_SEARCHRESULT_NORESULT);
                            });
                        }
                        else
                        {
                            List<SearchResultCollection> displayList = new List<SearchResultCollection>();
                            // The dialog lists at most 25 hits but receives the full count. With
                            // 40 hits, 25 rows are shown, the dialog is given 40, and all 40
                            // entries are processed if the user confirms.
                            int count = searchResult.Length > 25 ? 25 : searchResult.Length;
                            for (int i = 0; i < count; i++)
                            {
                                // Checked for each row, so a termination request stops the step
                                // before the dialog opens.
                                if (context.IsForceTerminated)
                                    throw new LFCServiceException(CALDADORServiceErrorCode.ActionTerminated);

                                displayList.Add(
                                    new SearchResultCollection(
                                    searchResult[i].name,
                                    searchResult[i].templateName,
                                    searchResult[i].path));
                            }
                            // The dialog runs on the UI thread and its bool result is carried
                            // back. Only DialogResult.Yes counts as confirmation; any other result
                            // is treated as a cancel.
                            bool setFields = context.InvokeOnUIThread<bool>(() =>
                            {
                                using (LFCSearchResultDlg dlg = new LFCSearchResultDlg())
                                {
                                    dlg.Initialize(displayList, searchResult.Length, ActionAfterSearch.AssignField);

                                    DialogResult result = dlg.ShowDialog(new Win32Window(context.ContextWindow));
                                    if (result == DialogResult.Yes)
                                    {
                                        return true;
                                    }
                                }
                                return false;
                            });

                            // Stays null until an entry fails, so a null value after the loop
                            // means every entry succeeded.
                            AssigningFieldsErrorDialog reportDlg = null;
                            int failCount = 0;
                            if (setFields)
                            {

                                context.UpdateLoadingMark(Properties.Resources.STR_ASSIGN_FIELDS_PART2);
                                TokenUtility tokenUtil = new TokenUtility(context);

                                int entryCount = 0;
                                // Receives the id of every entry the loop reaches, whether it
                                // failed or not, for the business process start.
                                List<int> entryList = new List<int>(searchResult.Length);
                                foreach (WebAccess.ConnectorSearchResult entry in searchResult)
                                {
                                    if (context.IsForceTerminated)
                                        throw new LFCServiceException(CALDADORServiceErrorCode.ActionTerminated);

                                    // If the user cancels in the error dialog, the remaining
                                    // entries are skipped, and so are the completion message and
                                    // the business process start.
                                    if (reportDlg != null && reportDlg.IsCancel)
                                    {
                                        return true;
                                    }

                                    try
                                    {
                                        // A new action is created for each entry, so no settings
                                        // on the action object carry over from one entry to the
                                        // next.
                                        AssignFieldsThroughWA action = new AssignFieldsThroughWA();
                                        action.AssignTemplateValueMode = AssignTemplateValue;
                                        action.RemoveFieldsFromTemplate = RemoveOldFields;
                                        // Substituted again for each entry with the
                                        // post-confirmation token utility; a null NewTemplate
                                        // becomes an empty string before substitution.
                                        action.TemplateName = tokenUtil.SubstituteTokens(NewTemplate ?? "", true);

                                        // Assign fields to each entry
                                        action.Run(entry.id, context, lfcSession, Repository, tokenUtil, _stepDef);
                                    }
                                    catch (Exception ex)
                                    {
                                        // An exception from one entry is recorded and the loop
                                        // goes on to the next entry.
                                        failCount++;
                                        log.Error(string.Format("Entry {0}", entry.name), ex);
                                        if (reportDlg == null)
                                        {
                                            reportDlg = new AssigningFieldsErrorDialog(context);
                                            reportDlg.OnInitialize();
                                        }
                                        // The entry id is added to the report only when the user
                                        // has the right to open the server log panel.
                                        if (lfcSession.HasFeatureRight(WebAccess.FeatureRights.CanAccessServerLogPanel))
                                        {
                                            reportDlg.OnErrorOccur(new ErrorReportArgs(entry.name, ex, entry.id));
                                        }
                                        else
                                        {
                                            reportDlg.OnErrorOccur(new ErrorReportArgs(entry.name, ex));
                                        }
                                    }
                                    // Counts every entry processed, successful or not, so the
                                    // error dialog title shows progress such as 3 of 40.
                                    entryCount++;
                                    if (reportDlg != null)
                                    {
                                        reportDlg.SetTitle(entryCount, searchResult.Length);
                                    }

                                    // Registered even when the assignment for this entry threw.
                                    context.AddWorkflowStartingEntry(new WfInstanceEntryData()
                                    {
                                        Id = entry.id,
                                        Repository = this.Repository
                                    });

                                    entryList.Add(entry.id);
                                }

                                // No report dialog means nothing failed, so a plain message is
                                // shown. Its wording is plural only when more than one entry was
                                // processed.
                                if (reportDlg == null)
                                {
                                    if (searchResult.Length > 1)
                                    {
                                        context.InvokeOnUIThread(() =>
                                        {
                                            MessageBoxUtil.ShowInformation(context.ContextWindow, string.Format(Properties.Resources.STR_ACTION_ASSIGNFIELDS_COMPLETE, searchResult.Length));
                                        });
                                    }
                                    else
                                    {
                                        context.InvokeOnUIThread(() =>
                                        {
                                            MessageBoxUtil.ShowInformation(context.ContextWindow, string.Format(Properties.Resources.STR_ACTION_ASSIGNFIELDS_COMPLETE_SINGLE, searchResult.Length));
                                        });
                                    }
                                }
                                else
                                {
                                    // A final report line carries the failure count, and then the
                                    // dialog is told the total number of entries.
                                    reportDlg.OnErrorOccur(new ErrorReportArgs(null, null, failCount));
                                    reportDlg.OnComplete(searchResult.Length);
                                }

                                // Runs once, after all entries, with every collected id, and only
                                // when a business process name is configured.
                                if (!string.IsNullOrEmpty(BusinessProcessName))
                                {
                                    StartBusinessProcess(context, lfcSession, entryList);
                                }
                            }
                            else
                            {
                                log.Info("User cancelled current operation.");
                                // Declining in the dialog ends the step as a success without
                                // changing anything.
                                return true;
                            }
                        }
                    }
                    else
                    {
                        log.Info("The search query is empty");
                        context.InvokeOnUIThread(() =>
                        {
                            MessageBoxUtil.ShowInformation(context.ContextWindow, Properties.Resources.STR_SEARCHRESULT_NOQUERY);
                        });
                    }
                }
            }
            else
            {
                log.Error("Fail to establish connection.");
            }
            log.Info("end");
            return continueWork;
        }
    }
}
