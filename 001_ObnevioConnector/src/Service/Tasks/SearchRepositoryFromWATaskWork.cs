/*
 * Runs a repository search through web access and reports the outcome to the task flow as a
 * notification that holds a URL to show. Execute first tries automatic login. If that fails for
 * bad credentials, it prompts until a login works or the flow is canceled. It then checks the
 * search right, expands tokens in the query and searches. One hit yields a notification for that
 * entry; more hits fill ListResults with up to 25 entries and point to a results page.
 */
using Obnevio.Connector.Configuration;
using Obnevio.Connector.Utils;
using Obnevio.WebAccess.ClientLib;
using Obnevio.WebAccess.ClientLib.WebAccess;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.Connector.Service.Tasks
{
    class SearchRepositoryFromWATaskWork : ISearchResultsProvider, IWork
    {
        private TaskFlowContext _taskFlowContext;
        private IWACredentialRequiredHandler _credentialHandler;
        private OpenWAUrlWrapper _openWAUrl;

        public SearchRepositoryFromWATaskWork(TaskFlowContext taskFlowContext, IWACredentialRequiredHandler credentialHandler, OpenWAUrlWrapper openWAUrl)
        {
            _taskFlowContext = taskFlowContext;
            _credentialHandler = credentialHandler;
            _openWAUrl = openWAUrl;
            // Query and timeout are read once here.
            Query = openWAUrl.Query;
            Timeout = openWAUrl.Timeout;
        }

        public string Query { get; private set; }

        public int Timeout { get; private set; }

        public string WorkName { get { return ""; } }

        /// <summary>
        /// Stays null unless there were two or more hits; then it holds at most the first 25, while
        /// ResultsCount keeps the full count.
        /// </summary>
        public List<SearchResultDoc> ListResults { get; set; }

        public int ResultsCount { get; set; }

        public string ParsedQuery { get; set; }

        public bool CanGetInformation { get; set; }

        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.SearchRepositoryFromWATaskWork");

        public bool Execute(FlowContext context)
        {
            log.Info("auto WA search start");
            // Results from an earlier run are cleared first, so a failed or empty run leaves empty
            // values.
            ListResults = null;
            ResultsCount = 0;
            ParsedQuery = "";
            CanGetInformation = false;

            WebAccessClientLib session = null;
            bool needNewCredentail = false;
            try
            {
                _taskFlowContext.Notify(new AuthenticatingNotification());
                session = _credentialHandler.GetAutoLoginSession();


            }

            catch (CALDADORServiceException lfce)
            {
                // A bad web access credential, or any other exception whose message contains
                // "9010", leads to the credential prompt. Every other error ends the run.
                if (lfce.ErrorCode == CALDADORServiceErrorCode.WebAccessBadCredential)
                {
                    needNewCredentail = true;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception e)
            {
                if (e.Message.Contains("9010"))
                {
                    needNewCredentail = true;
                }
                else
                {
                    throw e;
                }
            }

            if (needNewCredentail)
            {
                // Commands other than LoginRepositoryCommand are ignored, and a failed login sends
                // the prompt again. Only cancelation leaves the loop without a session.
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
                        if (_credentialHandler.TryGetSession(out session))
                        {
                            break;
                        }
                    }
                }
            }


            using (session)
            {
                if (_taskFlowContext.IsCanceled)
                {
                    throw new CALDADORFlowBreakException();
                }

                _taskFlowContext.Notify(new SearchingNotification());

                // The search right is checked only when login information is present; without it
                // the search goes ahead.
                if (session.LoginInfo != null && !session.HasFeatureRight(FeatureRights.STANDARD_SEARCH_PANE_OPERATIONS))
                {
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.NoSearchRight);
                }

                // An empty query skips the search: no result notification is sent, and Execute
                // still returns true.
                if (!String.IsNullOrEmpty(Query))
                {
                    TokenUtility tokenUtility = new TokenUtility(context, true);
                    string parsedQuery = tokenUtility.SubstituteTokens(Query, true);
                    ParsedQuery = parsedQuery;
                    CanGetInformation = session.HasFeatureRight(FeatureRights.OPEN_ENTRY_ALL_INFORMATION);

                    log.Info("start searching");
                    List<WASearchResult> searchResults = session.GetConnectorSearchResultsFromWA(parsedQuery, Timeout);
                    log.Info("searching completed");

                    if (searchResults.Count == 1)
                    {
                        log.Info("open 1 entry");
                        // Entry types 0 and 1 count as folders, every other type as a document.
                        // The URL built from the web access address, repository and id is passed
                        // on for the iframe.
                        bool isFolder = (searchResults[0].EntryType == 0 || searchResults[0].EntryType == 1) ? true : false;
                        var WAUrl = Utils.WAUrlUtil.GetSearchOneEntryUrl(_openWAUrl.WAUrl, _openWAUrl.Repository, searchResults[0].Id, isFolder);
                        log.InfoFormat("open {0} in iframe", WAUrl);
                        _taskFlowContext.Notify(new SearchResultFromWANotification(searchResults[0].Id, isFolder, WAUrl));
                    }
                    else
                    {
                        string searchResultsPageUrl = null;
                        if (searchResults.Count > 1)
                        {
                            ListResults = new List<SearchResultDoc>();
                            ResultsCount = searchResults.Count;
                            // At most 25 hits are copied: with 40 hits, ResultsCount is 40 and the
                            // list holds indices 0 to 24. Ranking stays null for these results.
                            int iterCount = ResultsCount >= 25 ? 25 : ResultsCount;
                            for (int i = 0; i < iterCount; i++)
                            {
                                ListResults.Add(new SearchResultDoc
                                {
                                    DocumentName = searchResults[i].Name,
                                    EntryID = searchResults[i].Id,
                                    Path = searchResults[i].Path,
                                    IsFolder = (searchResults[i].EntryType == 0 || searchResults[i].EntryType == 1) ? true : false,
                                    Ranking = null
                                });
                            }


                            log.Info("open search result page");
                            searchResultsPageUrl = Utils.WAUrlUtil.GetSearchMultipleResults(_openWAUrl.WAUrl, _openWAUrl.Repository, parsedQuery);
                            log.InfoFormat("open {0} in iframe", searchResultsPageUrl);
                        }

                        // Zero hits also end up here. The URL stays null, and because the count is
                        // 0 the notification carries no command.
                        _taskFlowContext.Notify(new SearchResultFromWANotification(parsedQuery, searchResults.Count, searchResultsPageUrl));
                    }

                }

            }
            log.Info("end");
            return true;
        }
    }
}
