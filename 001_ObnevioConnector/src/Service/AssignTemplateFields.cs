/*
 * Assigns a template and field values to the entries returned by a configured search. Execute
 * takes one of two routes. With LaunchCAT it logs a client in, lets the client run the search and
 * assigns fields to the ids it returns. Otherwise it searches through a repository session,
 * confirms the hits with the user and processes every row in ProcessSearchResult. Failures per
 * entry are collected in an error dialog rather than stopping the run, and the processed ids are
 * handed on to workflow and to an optional business process.
 */
#region using directives
using Obnevio.ClientAutomation;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Step settings are read once in the constructor and stay fixed afterwards; per-run state
    /// lives in _context, _clientError and _errorDlg.
    /// </summary>
    class AssignTemplateFields : BusinessProcessWork
    {
        #region fields
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.AssignTemplateFields");
        private LFCStepDef _stepDef;
        /// <summary>
        /// Set to ServiceError.OK before each client launch; Execute throws it as an
        /// LFCServiceException when the launch leaves it above OK.
        /// </summary>
        private int _clientError;
        /// <summary>
        /// Created only on the first failed entry. Once it exists, the final report becomes the
        /// error summary instead of an information message, and its IsCancel flag stops the entry
        /// loop. Only the constructor resets it to null.
        /// </summary>
        AssigningFieldsErrorDialog _errorDlg;
        /// <summary>
        /// Kept so the message helpers can reach the owner window without taking a context
        /// parameter.
        /// </summary>
        private FlowContext _context;
        #endregion

        #region initialization

        public AssignTemplateFields(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
            // Set before the loop so that an OpenIfOneResult attribute can still override it;
            // every other property keeps its type default when its attribute is absent.
            OpenIfOneResult = true; // default value
            // Attributes are matched by exact name, and a repeated name overwrites the earlier
            // value. Convert.ToBoolean accepts only True/False text in any case and
            // Convert.ToInt32 only integer text, so any other value throws here and the step is
            // not built.
            foreach (LFCAttributeDef attrib in stepDef.Attributes)
            {
                if (attrib.Name == BuiltInConstant.LFQuery)
                    Query = attrib.Value;
                else if (attrib.Name == BuiltInConstant.OpenIfOneResult)
                    OpenIfOneResult = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.ShowInNewWindow)
                    ShowInNewWindow = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.ShowSearchPane)
                    ShowSearchPane = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.FirstOnly)
                    FirstOnly = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.AssignTemplateMode)
                    AssignTemplateValue = (AssignTemplateMode)Convert.ToInt32(attrib.Value);
                else if (attrib.Name == BuiltInConstant.RemoveOldFields)
                    RemoveOldFields = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.NewTemplate)
                    NewTemplate = attrib.Value;
                else if (attrib.Name == BuiltInConstant.LaunchClient)
                    LaunchCAT = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.TimeOut)
                    Timeout = Convert.ToInt32(attrib.Value);
            }
            _errorDlg = null;
        }

        #endregion

        #region properties
        public int Timeout { get; private set; }
        public bool LaunchCAT { get; private set; }
        public string Query { get; private set; }
        public bool OpenIfOneResult { get; private set; }
        public bool ShowInNewWindow { get; private set; }
        public bool ShowSearchPane { get; private set; }
        public bool FirstOnly { get; private set; }
        public string NewTemplate { get; private set; }
        public bool RemoveOldFields { get; private set; }
        public AssignTemplateMode AssignTemplateValue { get; private set; }
        #endregion

        #region overrides
        public override string WorkName
        {
            get
            {
                return Properties.Resources.STR_ASSIGN_FIELDS_PART1;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Returns true whenever it does not throw, including when no session can be established.
        /// </summary>
        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            _context = context;
            if (LaunchCAT)
            {
                LaunchOptions options = new LaunchOptions();
                options.HiddenWindow = false;
                options.Position = WindowPosition.MAXIMIZED;
                options.RepositoryName = this.Repository;

                // A zero port leaves the bare server name; server srv with port 8080 gives
                // "srv:8080".
                if (Port == 0)
                    options.ServerName = this.LFServer;
                else
                    options.ServerName = string.Format("{0}:{1}", this.LFServer, this.Port.ToString());

                options.ShowSplashScreen = true;
                bool bContinue = true;
                // UserCredentials is the starting mode; the cloud and forms branches switch it
                // only after their authentication test passes.
                options.AuthenticationMode = AuthenticationMode.UserCredentials;
                // When the cloud test fails, bContinue stays true and the launch goes ahead with
                // the options built so far.
                if (IsCloud) // cloud account
                {
                    string token, cloudRepo;
                    if (TestAuthentication(context, out token, out cloudRepo))
                    {
                        options.AuthenticationMode = AuthenticationMode.Cloud;
                        options.SAML = token;
                        options.ServerName = cloudRepo;
                        options.RepositoryName = cloudRepo;
                    }
                }
                else if (WindowsAuth) // windows authentication
                {
                    string uname;
                    string pass;
                    // Only the result is used: the out values are discarded and no user name or
                    // password is put into the options.
                    bContinue = TestAuthentication(context, out uname, out pass);
                }
                else // forms authentication
                {
                    string saml;
                    string pass;
                    if (TestAuthentication(context, out saml, out pass))
                    {
                        // With LFDSAuth, the first out value of TestAuthentication is passed as
                        // the SAML token. Otherwise the stored user name and the password, turned
                        // into a plain string, go to the client.
                        if (LFDSAuth)
                        {
                            options.AuthenticationMode = AuthenticationMode.SAML;
                            options.SAML = saml;
                        }
                        else
                        {
                            options.UserName = UserName;
                            string passValue = StringUtils.GetStringFromSecureString(Password);
                            options.Password = passValue;
                        }
                    }
                    else
                        bContinue = false;
                }

                if (bContinue)
                {
                    // Reset before launching so that a value left from an earlier run cannot raise
                    // the exception below.
                    _clientError = (int)ServiceError.OK;
                    LaunchClient(context, options);
                    if (_clientError > (int)ServiceError.OK)
                        throw new LFCServiceException(_clientError);
                }
            }
            else
            {
                // Both trailing out values are discarded; only the session is used, and the using
                // block disposes it.
                if (TryGetSession(context, out Session session, out _, out _))
                {
                    using (session)
                    {
                        // Checked before any search runs, so a user without this feature right
                        // gets CAT_SEARCH_PERMISSION_DENIED and no entry is touched.
                        if (!session.HasAllFeatureRights(FeatureRights.RWAClientCompatibility))
                            throw new LFCServiceException((int)ServiceError.CAT_SEARCH_PERMISSION_DENIED);

                        TokenUtility tokenUtility = new TokenUtility(context, true);
                        // Tokens in the configured query are replaced with values from the flow
                        // context before the search is built.
                        String query = tokenUtility.SubstituteTokens(Query, true);
                        using (Search search = new Search(session, query))
                        {
                            using (SearchResultListing listing = SearchWithRA(session, context, search, Timeout))
                            {
                                ProcessSearchResult(context, listing, session);
                            }
                        }
                    }
                }
                else
                {
                    log.Error("Fail to establish session.");
                }
            }

            log.Info("end");
            return true;
        }

        /// <summary>
        /// Runs on the UI thread through GetSearchConfirmResult; only a Yes answer counts as
        /// confirmation, and any other dialog result means cancel.
        /// </summary>
        bool ShowSearchResultDlg(FlowContext context, List<SearchResultCollection> searchList, int num)
        {
            using (LFCSearchResultDlg dlg = new LFCSearchResultDlg())
            {
                dlg.Initialize(searchList, num, ActionAfterSearch.AssignField);
                var res = dlg.ShowDialog(new Win32Window(context.ContextWindow));
                if (res == System.Windows.Forms.DialogResult.Yes)
                    return true;
            }

            return false;
        }
        bool GetSearchConfirmResult(FlowContext context, List<SearchResultCollection> searchList, int num)
        {
            return context.InvokeOnUIThread(() => ShowSearchResultDlg(context, searchList, num));
        }
        /// <summary>
        /// Shows the first rows for confirmation, then assigns fields to every row of the listing.
        /// It finishes with a summary and, when a business process is named, starts it with the ids
        /// of all processed rows.
        /// </summary>
        private void ProcessSearchResult(FlowContext context, SearchResultListing listing, Session session)
        {
            int num = listing.RowsCount;
            if (num == 0)
            {
                _context.InvokeOnUIThread(() =>
                {
                    ShowInformationMessage(Properties.Resources.STR_SEARCHRESULT_NORESULT);
                });
                return;  // no search result, quit
            }

            List<SearchResultCollection> searchList = new List<SearchResultCollection>();
            // Only the preview is capped. With 40 rows, rows 1 to 25 are listed, but the dialog
            // and the loop below still use 40.
            int nTop = num <= 25 ? num : 25;  // presents top 25 results in dialog
            int numFailed = 0;  // number of operation failed
            int numSucceed = 0;
            List<int> entryIds = new List<int>(num);
            // Listing rows are 1-based, so the loop runs from 1 to nTop inclusive.
            for (int i = 1; i <= nTop; i++)
            {
                // A forced termination aborts by exception rather than by returning, so no summary
                // or business process follows.
                if (context.IsForceTerminated)
                    throw new LFCServiceException((int)ServiceError.CAT_SERVICE_ABORTED);
                searchList.Add(new SearchResultCollection(listing.GetDatumAsString(i, SystemColumn.EntryTypeName),
                                                          listing.GetDatumAsString(i, SystemColumn.Name),
                                                          listing.GetDatumAsString(i, SystemColumn.FullPath)));
            }

            var searchConfirmDlg = new LFCSearchResultDlg();
            searchConfirmDlg.Initialize(searchList, num, ActionAfterSearch.AssignField);
            // Cancelling here leaves every entry unchanged and skips both the summary and the
            // business process.
            if (!GetSearchConfirmResult(context, searchList, num))
            {
                // cancelled
                log.Info("User cancelled current operation. ");
                return;
            }

            context.UpdateLoadingMark(Properties.Resources.STR_ASSIGN_FIELDS_PART2);

            // good to go
            for (int i = 1; i <= num; i++)
            {
                if (context.IsForceTerminated)
                    throw new LFCServiceException((int)ServiceError.CAT_SERVICE_ABORTED);
                // Cancelling the error dialog ends the loop with a plain return, so later rows are
                // skipped and no summary or business process runs.
                if (_errorDlg != null && _errorDlg.IsCancel)
                    return;

                object obj = listing.GetDatum(i, SystemColumn.EntryId);
                int entryid = (int)obj;
                // Read from the EntryTypeName column; this is the text the log line and the error
                // report show for the row.
                string fullpath = listing.GetDatumAsString(i, SystemColumn.EntryTypeName);
                try
                {
                    // A missing or unreadable entry fails here and is counted like an assignment
                    // failure. AssignTemplateFieldsOnSearchResults opens its own EntryInfo for the
                    // work.
                    using (EntryInfo entry = Entry.GetEntryInfo(entryid, session))
                    {
                        AssignTemplateFieldsOnSearchResults(context, entryid, session);
                    }
                }
                catch (Exception e)
                {
                    numFailed++;
                    log.Error($"Entry {fullpath} ", e);
                    // Users without LFAdmin get -1 instead of the entry id in the error report.
                    int id = session.HasAllFeatureRights(FeatureRights.LFAdmin) ? entryid : -1;
                    ShowProgressErrorMessage(fullpath, e, id);
                }
                // Also reached after a failure, so numSucceed counts processed rows and drives the
                // progress title, for example 3 of 10.
                numSucceed++;
                if (_errorDlg != null)
                    _errorDlg.SetTitle(numSucceed, num);
                // Every processed row is registered as a workflow starting entry and added to
                // entryIds, whether or not its assignment failed.
                context.AddWorkflowStartingEntry(new LFC.Workflow.ClientLib.WfInstanceEntryData()
                {
                    Id = entryid,
                    Repository = Repository,
                    Server = this.LFServer
                });
                entryIds.Add(entryid);
            }

            // display error report or information
            if (_errorDlg == null)
            {
                // num is the row count: 2 or more picks the plural message, 1 the single one.
                if (num > 1)
                {
                    _context.InvokeOnUIThread(() =>
                    {
                        ShowInformationMessage(string.Format(Properties.Resources.STR_ACTION_ASSIGNFIELDS_COMPLETE, num));
                    });
                }
                else
                {
                    _context.InvokeOnUIThread(() =>
                    {
                        ShowInformationMessage(string.Format(Properties.Resources.STR_ACTION_ASSIGNFIELDS_COMPLETE_SINGLE, num));
                    });
                }
            }
            else
            {
                // The summary call passes numFailed in the id slot with no file or exception, and
                // OnComplete then gets the total row count.
                ShowProgressErrorMessage(null, null, numFailed);
                _errorDlg.OnComplete(num);
            }

            // start business process
            if (!String.IsNullOrEmpty(BusinessProcessName))
            {
                context.UpdateLoadingMark(Properties.Resources.STR_STARTBP_AfterOtherAction);
                StartBusinessProcess(context, session, entryIds);
            }
        }

        private void ShowInformationMessage(string information)
        {
            MessageBoxUtil.ShowInformation(_context.ContextWindow, information);
        }

        /// <summary>
        /// Creates and initializes the error dialog on the first call and reuses it for every later
        /// error.
        /// </summary>
        private void ShowProgressErrorMessage(string filename, Exception e, int id)
        {
            if (_errorDlg == null)
            {
                _errorDlg = new AssigningFieldsErrorDialog(_context);
                _errorDlg.OnInitialize();
            }

            _errorDlg.OnErrorOccur(new ErrorReportArgs(filename, e, id));
        }

        /// <summary>
        /// Logs a client in, runs the search inside it and assigns fields to each returned id. If
        /// the in-client search throws, the same query is run through a repository session and
        /// ProcessSearchResult handles the rows; resultIds then stays null and the method returns.
        /// Errors from login or assignment are logged and not rethrown. The finally block disposes
        /// the client instance and closes the last session.
        /// </summary>
        private void LaunchClient(FlowContext context, LaunchOptions options)
        {
            using (ClientManager manager = new ClientManager())
            {
                log.Info("launching new client instance");
                MainWindow win;
                ClientInstance clientInstance = null;
                IEnumerable<int> resultIds = null;

                Session session = null;
                try
                {
                    clientInstance = manager.LogIn(options, out win);
                    try
                    {
                        if (clientInstance != null)
                            log.Info("a new client instance is created");
                        // Without a main window no search runs, resultIds stays null and the
                        // method returns below.
                        if (win == null)
                            log.Info("there is an error when logging in the client, the main window could not be retrieved");
                        else
                            resultIds = LaunchSearch(context, win);
                        _clientError = (int)ServiceError.OK;
                    }
                    catch (Exception e)
                    {
                        log.Error("there is an error from CAT", e);
                        if (TryGetSession(context, out Session searchSession, out _, out _))
                        {
                            using (searchSession)
                            {
                                TokenUtility tokenUtility = new TokenUtility(context, true);
                                String query = tokenUtility.SubstituteTokens(Query, true);
                                using (Search search = new Search(searchSession, query))
                                {
                                    using (SearchResultListing listing = SearchWithRA(searchSession, context, search, Timeout))
                                    {
                                        ProcessSearchResult(context, listing, searchSession);
                                    }
                                }
                            }
                        }
                        else
                            log.Info("Fail to establish session.");
                    }

                    // Null here means the query was empty, the window was missing or the fallback
                    // path ran.
                    if (resultIds == null) return;

                    int totalNum = 0;
                    int lastEntryID = 0;
                    foreach (int entryId in resultIds)
                    {
                        ++totalNum;
                        lastEntryID = entryId;
                        // A new session is made from the client's current repository connection
                        // for each id, and the previous session is closed first, so at most one is
                        // open at a time.
                        string connectionString = win.GetCurrentRepository().GetConnectionString();
                        if (session != null)
                            session.Close();
                        session = Session.CreateFromSerializedLFConnectionString(connectionString);
                        AssignTemplateFieldsOnSearchResults(context, entryId, session);
                        // With FirstOnly only the first returned id is processed, which also
                        // leaves totalNum at 1.
                        if (FirstOnly)
                        {
                            break;
                        }
                    }

                    // The search itself ran with OpenIfOneResult off, so a single result is opened
                    // only here, after its fields have been assigned.
                    if (totalNum == 1 && OpenIfOneResult)
                    {
                        OpenOptions openOptions = new OpenOptions();
                        win.OpenDocumentById(lastEntryID, openOptions);
                    }
                }
                catch (Exception e)
                {
                    log.Error("there is an error when assigning fields", e);
                }
                finally
                {
                    if (clientInstance != null)
                        clientInstance.Dispose();
                    if (session != null)
                        session.Close();
                }
            }
        }

        /// <summary>
        /// A fresh AssignFields is built for each entry, so a change Run makes to its
        /// RemoveFieldsFromTemplate does not carry over to the next entry.
        /// </summary>
        AssignFields AssignFieldsGenerator()
        {
            AssignFields assign = new AssignFields();
            assign.TemplateName = NewTemplate;
            // Always true here, so the entry's current field values are read and passed to the
            // field initializer.
            assign.GetOldFields = true;
            assign.RemoveFieldsFromTemplate = RemoveOldFields;
            assign.AssignTemplateValueMode = AssignTemplateValue;
            return assign;
        }

        /// <summary>
        /// Opens the entry by id in the given session and disposes it after Run. The TokenUtility
        /// is built with false, unlike the true used for the search query.
        /// </summary>
        private void AssignTemplateFieldsOnSearchResults(FlowContext context, int entryid, Session session)
        {
            using (EntryInfo entry = Entry.GetEntryInfo(entryid, session))
            {
                TokenUtility tokenUtility = new TokenUtility(context, false);
                AssignFieldsGenerator().Run(entry, context, session, tokenUtility, _stepDef);
            }
        }

        /// <summary>
        /// Returns the ids reported by the client's search, or null when the configured query is
        /// empty.
        /// </summary>
        private IEnumerable<int> LaunchSearch(FlowContext context, MainWindow mainWindow)
        {
            string query = this.Query;
            if (!string.IsNullOrEmpty(query))
            {
                TokenUtility tokenUtility = new TokenUtility(context, true);
                query = tokenUtility.SubstituteTokens(query, true);

                // perform search
                SearchOptions options = new SearchOptions();
                options.EagerlyRetrieveResults = true;
                options.NewWindow = this.ShowInNewWindow;
                // Kept off so the client does not open a single result itself; LaunchClient makes
                // that decision after assigning fields.
                options.OpenIfOneResult = false;
                options.Query = query;
                options.LeftPaneDisplay = ShowSearchPane ? LeftPane.ShowAndActivate : LeftPane.HideAndDeactivate;

                log.InfoFormat("run query {0}", query);
                return mainWindow.LaunchSearch(options);
            }

            log.Info("the query is empty");
            return null;

        }
        #endregion

    }

}
