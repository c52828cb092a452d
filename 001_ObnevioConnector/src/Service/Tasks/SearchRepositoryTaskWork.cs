/*
 * Runs a repository search directly over a repository session and reports the outcome to the task
 * flow. Execute logs in automatically, and if that fails with repository error code 9010 it
 * prompts for credentials until a login works or the flow is canceled. It checks search rights,
 * applies the user's stored search settings, and polls the running search until it completes,
 * fails, is force-terminated or times out. A single hit becomes a notification that opens the
 * entry, with shortcuts resolved to their targets. More hits fill ListResults with the 25 most
 * relevant rows.
 */
using Obnevio.Connector.Configuration;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Exceptions;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using System.Collections.Generic;
using System.Security;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Service.Tasks
{
    class SearchRepositoryTaskWork : ISearchResultsProvider, IWork
    {
        private TaskFlowContext _taskFlowContext;
        private ICredentialRequiredHandler _credentialHandler;


        public SearchRepositoryTaskWork(TaskFlowContext taskFlowContext, ICredentialRequiredHandler credentialHandler, string query, int timeout)
        {
            _taskFlowContext = taskFlowContext;
            _credentialHandler = credentialHandler;
            Query = query;
            // A timeout of zero or less falls back to 300000. The polling loop counts it in
            // milliseconds, so the default is five minutes.
            if (timeout <= 0)
            {
                SearchTimeOut = 300000;
            }
            else
            {
                SearchTimeOut = timeout;
            }
        }

        public string Query { get; private set; }

        public int SearchTimeOut { get; private set; }

        public string WorkName { get { return ""; } }

        /// <summary>
        /// Stays null unless two or more rows were found; then it holds the first 25 by relevance,
        /// while ResultsCount keeps the full count.
        /// </summary>
        public List<SearchResultDoc> ListResults { get; set; }

        public int ResultsCount { get; set; }

        public string ParsedQuery { get; set; }

        /// <summary>
        /// Set during Execute to whether the session has the right to view document information.
        /// </summary>
        public bool CanGetInformation { get; set; }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.SearchRepositoryTaskWork");

        public bool Execute(FlowContext context)
        {
            log.Info("auto search start");
            // Results from a previous run are cleared, so a failed run leaves no earlier data
            // behind.
            ListResults = null;
            ResultsCount = 0;
            ParsedQuery = "";
            CanGetInformation = false;

            bool needNewCredential = false;
            Session session = null;
            try
            {
                session = _credentialHandler.GetAutoLoginSession();
            }
            catch (ObnevioRepositoryException exp)
            {
                // Only error code 9010 leads to the credential prompt. Any other repository error
                // ends the run, and exceptions of other types are not caught here.
                if (exp.ErrorCode == 9010)
                {
                    needNewCredential = true;
                }
                else
                {
                    throw;
                }
            }

            if (needNewCredential)
            {
                // Commands other than LoginRepositoryCommand are ignored, and a failed login
                // re-sends the prompt. The SAML token and host returned by TryGetSession are not
                // used here.
                while (true)
                {
                    _taskFlowContext.Notify(new CredentialRequiredNotification());
                    ITaskCommand command = _taskFlowContext.WaitForNextCommand();
                    if (_taskFlowContext.IsCanceled)
                    {
                        throw new CALDADORFlowBreakException();
                    }

                    if (command is LoginRepositoryCommand)
                    {
                        _taskFlowContext.Notify(new AuthenticatingNotification());
                        if (_credentialHandler.TryGetSession(out session, out var samlToken, out var hostURL))
                        {
                            break;
                        }
                    }
                }
            }

            // now should have a valid Session
            using (session)
            {
                // Checked again before searching, so a cancel during login stops the work.
                if (_taskFlowContext.IsCanceled)
                {
                    throw new CALDADORFlowBreakException();
                }

                _taskFlowContext.Notify(new SearchingNotification());
                // Searching needs all of the LfAdvancedSearchFull rights; without them the run
                // fails with NoSearchRight.
                if (!session.HasAllFeatureRights(FeatureRights.LfAdvancedSearchFull))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.NoSearchRight);

                // try load search settings first
                CALDADORSearchOptions caldadorSearchOptions = new CALDADORSearchOptions();
                // Settings stored on the user are copied onto the search below. The collation is
                // set only when the user does not use the default.
                caldadorSearchOptions.LoadFromUserAttribute(session);

                TokenUtility tokenUtility = new TokenUtility(context, true);
                // Tokens in the query are replaced from the flow context. The result is kept in
                // ParsedQuery and passed on in the multi-hit notification.
                string parsedQuery = tokenUtility.SubstituteTokens(Query, true);
                ParsedQuery = parsedQuery;
                CanGetInformation = session.HasAllFeatureRights(FeatureRights.VIEW_DOCUMENT_INFORMATION);

                using (Search search = new Search(session, parsedQuery))
                {
                    if (!caldadorSearchOptions.UseDefaultCollation)
                        search.ComparisonCollationRule = caldadorSearchOptions.ComparisonCollationRule;
                    search.ContextHitLength = caldadorSearchOptions.ContextHitLength;
                    search.FullTextSearchResultLimit = caldadorSearchOptions.FullTextSearchResultLimit;
                    search.FuzzyFactor = caldadorSearchOptions.FuzzyFactor;
                    search.FuzzyType = caldadorSearchOptions.FuzzyType;
                    search.IsStemmingEnabled = caldadorSearchOptions.IsStemmingEnabled;
                    search.WillIncludeShortcuts = caldadorSearchOptions.WillIncludeShortcuts;

                    // The search runs asynchronously, and the loop polls it every 200 ms,
                    // refreshing its state each time. With a timeout of 1000, countDown goes 800,
                    // 600, 400, 200, 0, -200, and the timeout error is raised on the sixth poll,
                    // about 1.2 s in.
                    LongOperation lo = search.BeginRun(false);
                    int countDown = SearchTimeOut;
                    while (!lo.IsCompleted)
                    {
                        log.Debug("waiting for the search finished");
                        lo.Refresh();
                        System.Threading.Thread.Sleep(200);
                        // A search error ends the wait at once with that error code. A forced
                        // termination cancels the search before failing with ActionTerminated.
                        if (lo.ErrorCode != 0)
                        {
                            throw new ObnevioRepositoryException(lo.ErrorCode);
                        }
                        if (context.IsForceTerminated)
                        {
                            lo.Cancel();
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.ActionTerminated);
                        }
                        countDown -= 200;
                        if (countDown < 0)
                        {
                            log.Error("time out");
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.SearchRepositoryTimeout);
                        }
                    }
                    // Needed because a search already complete at the first check never enters the
                    // loop, and one that completes between polls leaves the loop before its error
                    // is checked.
                    if (lo.ErrorCode != 0)
                    {
                        throw new ObnevioRepositoryException(lo.ErrorCode);
                    }

                    // Shortcuts are listed but not followed. Rows are sorted by relevance, highest
                    // first, so the first 25 rows are the best matches; only the columns added
                    // here are read below.
                    SearchListingSettings searchListingSetting = new SearchListingSettings();
                    searchListingSetting.EntryFilter = EntryTypeFilter.EntryTypeFilterAll;
                    searchListingSetting.FollowShortcuts = false;
                    searchListingSetting.GroupByEntryType = caldadorSearchOptions.GroupByEntryType;
                    searchListingSetting.IncludeShortcuts = caldadorSearchOptions.WillIncludeShortcuts;
                    searchListingSetting.OmitOldVersions = caldadorSearchOptions.OmitOldVersions;
                    searchListingSetting.SortColumn = new Obnevio.RepositoryAccess.ColumnSpecifier(SystemColumn.Relevance);
                    searchListingSetting.SortDirection = SortDirection.Descending;
                    searchListingSetting.AddColumn(SystemColumn.EntryId);
                    searchListingSetting.AddColumn(SystemColumn.Name);
                    searchListingSetting.AddColumn(SystemColumn.EntryType);
                    searchListingSetting.AddColumn(SystemColumn.TemplateName);
                    searchListingSetting.AddColumn(SystemColumn.FullPath);
                    searchListingSetting.AddColumn(SystemColumn.CreationDate);
                    searchListingSetting.AddColumn(SystemColumn.Relevance);

                    log.Info("get search result");
                    using (SearchResultListing searchListing = search.GetResultListing(searchListingSetting))
                    {
                        // Listing rows are numbered from 1.
                        if (searchListing.RowCount == 1)
                        {

                            int entryId = (int)searchListing.GetDatum(1, SystemColumn.EntryId);
                            EntryType entryType = (EntryType)searchListing.GetDatum(1, SystemColumn.EntryType);
                            // A single shortcut hit is replaced by its target, so the notification
                            // opens the entry it points to. Anything that is not a document counts
                            // as a folder.
                            if (entryType == EntryType.EntryTypeShortcut)
                            {
                                ShortcutInfo info = Shortcut.GetShortcutInfo(entryId, session);
                                entryId = info.TargetId;
                                entryType = info.TargetType;
                            }
                            _taskFlowContext.Notify(new SearchResultNotification(entryId, entryType != EntryType.EntryTypeDocument));
                        }
                        else
                        {
                            if (searchListing.RowCount > 1)
                            {
                                ListResults = new List<SearchResultDoc>();
                                ResultsCount = searchListing.RowCount;
                                int iterCount = ResultsCount >= 25 ? 25 : ResultsCount;
                                // For shortcuts, EntryID keeps the shortcut's own id while
                                // TargetID and IsFolder come from the target. For other rows
                                // TargetID stays -1.
                                for (int i = 1; i <= iterCount; i++)
                                {
                                    int entryId = (int)searchListing.GetDatum(i, SystemColumn.EntryId);
                                    EntryType entryType = (EntryType)searchListing.GetDatum(i, SystemColumn.EntryType);
                                    int targetId = -1;
                                    if (entryType == EntryType.EntryTypeShortcut)
                                    {
                                        ShortcutInfo info = Shortcut.GetShortcutInfo(entryId, session);
                                        entryType = info.TargetType;
                                        targetId = info.TargetId;
                                    }
                                    // A null relevance leaves Ranking null.
                                    var ranking = searchListing.GetDatum(i, SystemColumn.Relevance);
                                    ListResults.Add(new SearchResultDoc
                                    {
                                        DocumentName = searchListing.GetDatumAsString(i, SystemColumn.Name),
                                        EntryID = entryId,
                                        Path = searchListing.GetDatumAsString(i, SystemColumn.FullPath),
                                        IsFolder = entryType != EntryType.EntryTypeDocument,
                                        TargetID = targetId,
                                        Ranking = ranking == null ? null : (int?)ranking
                                    });
                                }
                            }
                            // With zero rows the notification carries the count 0 and no command.
                            _taskFlowContext.Notify(new SearchResultNotification(parsedQuery, searchListing.RowCount));
                        }
                    }
                }
            }
            log.Info("end");
            return true;
        }

    }
}
