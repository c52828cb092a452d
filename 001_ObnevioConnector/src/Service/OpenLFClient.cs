/*
 * Runs a workflow step that opens a repository client, signs in and may run a search whose hits
 * can start a business process. The constructor reads the step's attributes into search settings.
 * Execute picks the authentication mode, checks the search right through TestHasSearchRight and
 * substitutes tokens in the query. It then runs LaunchClient on a thread-pool thread through
 * BeginInvoke and polls for it. LaunchClient logs in and calls LaunchSearch, which records hits on
 * the flow context and asks before starting the business process. Errors from the worker reach
 * Execute through _clientError and _clientErrorMessage, which Execute rethrows.
 */
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using LFC.Workflow.ClientLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Obnevio.Connector.Service
{
    internal class OpenLFClient : BusinessProcessWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenLFClient");
        /// <summary>
        /// The delegate type lets LaunchClient be started with BeginInvoke and finished with
        /// EndInvoke in CallbackMethod.
        /// </summary>
        public delegate void AsyncLaunchClient(FlowContext context, LaunchOptions options);
        private LFCStepDef _stepDef;
        /// <summary>
        /// Error code written by LaunchClient on the worker thread and read by Execute after the
        /// wait. Zero means no mapped error.
        /// </summary>
        private int _clientError;
        /// <summary>
        /// Raw exception message kept only when an error could not be mapped to a code in
        /// _clientError.
        /// </summary>
        private string _clientErrorMessage;
        /// <summary>
        /// The query after token substitution. Execute sets it and LaunchSearch reads it on the
        /// worker thread.
        /// </summary>
        private string _query;

        public OpenLFClient(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
            // These defaults apply unless an attribute overrides them; the other flags start false
            // and SearchTimeOut starts at 0. Convert.ToBoolean and Convert.ToInt32 throw on text
            // they cannot parse, so a malformed value fails construction.
            OpenIfOneResult = true;
            EagerlyRetrieveResults = false;
            foreach (LFCAttributeDef attribute in stepDef.Attributes)
            {
                // Unknown attribute names are ignored. If a name repeats, the last value wins.
                if (attribute.Name == BuiltInConstant.LFQuery)
                    Query = attribute.Value;
                else if (attribute.Name == BuiltInConstant.OpenIfOneResult)
                    OpenIfOneResult = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.ShowInNewWindow)
                    ShowInNewWindow = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.ShowSearchPane)
                    ShowSearchPane = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.TimeOut)
                    SearchTimeOut = Convert.ToInt32(attribute.Value);
                else if (attribute.Name == BuiltInConstant.EagerlyRetrieveResults)
                    EagerlyRetrieveResults = Convert.ToBoolean(attribute.Value);
            }
        }

        public string Query { get; private set; }

        public int SearchTimeOut { get; private set; }

        public bool OpenIfOneResult { get; private set; }

        public bool ShowInNewWindow { get; private set; }

        public bool ShowSearchPane { get; private set; }

        public bool EagerlyRetrieveResults { get; private set; }

        public override string WorkName => Resources.STR_OPENING_CLIENT;

        public override bool Execute(FlowContext context)
        {
            log.Info("start");

            // defines the launch options
            LaunchOptions options = new LaunchOptions();
            options.HiddenWindow = false;
            options.Position = WindowPosition.MAXIMIZED;
            options.RepositoryName = Repository;
            // Example: with IsSSL, Port 0 and LFServer "srv", port becomes 443 and ServerName
            // becomes "srv:443". Without SSL and with Port 0, ServerName stays "srv".
            int port = Port;
            if (IsSSL)
            {
                port = (port == 0) ? 443 : Port;
            }
            if (port == 0)
                options.ServerName = LFServer;
            else
                options.ServerName = string.Format("{0}:{1}", LFServer, port.ToString()); // ClientAutomation will need port if explicitly set
            options.ShowSplashScreen = true;

            // This stays true only when the right check passes; otherwise the client is never
            // launched.
            bool hasSearchRight = true;
            options.AuthenticationMode = AuthenticationMode.WindowsAuthentication;
            // For cloud, a successful check also supplies the SAML token and the host, and the
            // host serves as both server name and repository name.
            if (IsCloud)
            {
                string saml, cloudServerHost;
                if (TestHasSearchRight(context, out saml, out cloudServerHost))
                {
                    options.AuthenticationMode = AuthenticationMode.LFCloudSAMLAuthentication;
                    options.SAML = saml;
                    options.ServerName = cloudServerHost;
                    options.RepositoryName = cloudServerHost;
                }
                else
                    hasSearchRight = false;
            }
            else
            {
                string saml, serverName;
                // Windows authentication keeps the default mode and only needs the right check.
                if (WindowsAuth)
                {
                    hasSearchRight = TestHasSearchRight(context, out saml, out serverName);
                }
                else
                {
                    if (TestHasSearchRight(context, out saml, out serverName))
                    {
                        // LFDS sign-in passes the SAML token from the check; otherwise the stored
                        // user name and password are used.
                        if (LFDSAuth)
                        {
                            options.AuthenticationMode = AuthenticationMode.LFServerSAMLAuthentication;
                            options.SAML = saml;
                        }
                        else
                        {
                            options.UserName = UserName;
                            // The secure password is turned into a plain string because
                            // LaunchOptions takes a string.
                            string pswd = StringUtils.GetStringFromSecureString(Password);
                            options.Password = pswd;
                        }
                    }
                    else
                        hasSearchRight = false;
                }
            }

            if (hasSearchRight)
            {
                // defines the search definition
                if (!string.IsNullOrEmpty(Query))
                {
                    // Tokens in the query are replaced with values from the flow context before
                    // the search runs.
                    TokenUtility tokenUtility = new TokenUtility(context, true);
                    _query = tokenUtility.SubstituteTokens(Query, true);
                }

                // Cleared so that an error code or message from an earlier run cannot be thrown again.
                _clientError = 0;
                _clientErrorMessage = null;
                AsyncLaunchClient asyncLaunchClient = LaunchClient;
                // The delegate itself is passed as the state so CallbackMethod can call EndInvoke
                // on it.
                var asyncResult = asyncLaunchClient.BeginInvoke(context, options, new AsyncCallback(CallbackMethod), asyncLaunchClient);
                // 600 checks at 200 ms each give the 120 s limit. If the launch is still running
                // when the limit is reached, the error fields are read as they stand at that
                // moment.
                int num = 600; // Wait up to 120s
                while (!asyncResult.IsCompleted && num > 0)
                {
                    Thread.Sleep(200);
                    num--;
                }
                // A mapped error code takes precedence over a raw message.
                if (_clientError > 0)
                    throw new LFCServiceException(_clientError);
                if (!string.IsNullOrEmpty(_clientErrorMessage))
                {
                    throw new Exception(_clientErrorMessage);
                }
            }

            // This line is also reached when the search right is missing. The step still returns
            // true, because TestHasSearchRight has already shown the error.
            log.Info("end");
            return true;
        }

        private void CallbackMethod(IAsyncResult ra)
        {
            // The state is the delegate passed to BeginInvoke. EndInvoke completes the
            // asynchronous call.
            var state = ra.AsyncState as AsyncLaunchClient;
            if (state != null)
                state.EndInvoke(ra);
        }

        private void LaunchClient(FlowContext context, LaunchOptions options)
        {
            using (ClientManager mgr = new ClientManager())
            {
                log.Info("launching new client instance");
                MainWindow mainWin;
                ClientInstance inst = null;
                try
                {
                    // log into the Obnevio server
                    inst = mgr.LogIn(options, out mainWin);
                    if (inst != null)
                        log.Info("a new client instance is created");

                    // detect logging in status
                    if (mainWin == null)
                        log.Info("there is an error when logging in the client, the main window could not be retrieved");
                    else
                    {
                        LaunchSearch(context, mainWin);
                    }
                    // This clears the code only on success; on failure the catch block sets it.
                    _clientError = 0;
                }
                catch (Exception exc)
                {
                    log.Error("there is an error from CAT", exc);
                    // A message mentioning the client version, or a missing file, is reported as
                    // no compatible client found.
                    if (exc.Message.Contains("Obnevio client version") || exc is FileNotFoundException)
                        _clientError = CALDADORServiceErrorCode.CompatibleLFClientNotFound;

                    Win32Exception winExc = exc as Win32Exception;
                    if (winExc != null)
                    {
                        // A Win32Exception with this specific error code is treated the same way.
                        if (winExc.ErrorCode == -2147467259)
                        {
                            _clientError = CALDADORServiceErrorCode.CompatibleLFClientNotFound;
                        }
                    }
                    // Anything left unmapped keeps its message, which Execute throws as a plain
                    // Exception.
                    if (_clientError == 0)
                    {
                        _clientErrorMessage = exc.Message;
                    }
                }
                finally
                {
                    // The instance is disposed after the search and any business process start
                    // have finished; the manager is disposed by the using block.
                    inst?.Dispose();
                }
            }
        }

        private void LaunchSearch(FlowContext context, MainWindow mainWindow)
        {
            if (!string.IsNullOrEmpty(_query))
            {
                // configure the search options
                SearchOptions search_options = new SearchOptions();
                search_options.EagerlyRetrieveResults = EagerlyRetrieveResults;
                search_options.NewWindow = ShowInNewWindow;
                search_options.OpenIfOneResult = OpenIfOneResult;
                search_options.Query = _query;
                search_options.LeftPaneDisplay = ShowSearchPane ? LeftPane.OPEN : LeftPane.CLOSED;
                log.InfoFormat("run query {0}", _query);
                // Results that are not a List<int> are only logged. Nothing is stored and no
                // business process is started.
                var results = mainWindow.LaunchSearch(search_options) as List<int>;
                if (results == null)
                {
                    log.Info("search result is not List<int> type.");
                }
                else
                {
                    int numOfResults = results.Count;
                    // Hits are recorded before the business process part, so they are kept even if
                    // there is no process name or the user declines.
                    StoreSearchResult(context, results, mainWindow);
                    if (!string.IsNullOrEmpty(BusinessProcessName))
                    {
                        if (numOfResults > 0)
                        {
                            bool hasRight = true;
                            // A separate session is opened from the client's current repository
                            // connection to look up the process by name. hasRight is true only if
                            // a positive id is found.
                            using (Session session = Session.CreateFromSerializedLFConnectionString(mainWindow.GetCurrentRepository().GetConnectionString()))
                            {
                                int bpId = 0;
                                using (BusinessProcessInfoReader reader = BusinessProcess.EnumByName(BusinessProcessName, session))
                                {
                                    // Only the first match is taken.
                                    foreach (BusinessProcessInfo bpInfo in reader)
                                    {
                                        bpId = bpInfo.Id;
                                        break;
                                    }
                                }
                                hasRight = bpId > 0;
                            }
                            // With more than one hit, the confirmation belongs to the main window.
                            // With exactly one hit, it goes to the document viewer when that entry
                            // was opened.
                            if (numOfResults > 1)
                            {
                                mainWindow.SetFocus();
                                if (!MessageBoxUtil.ShowYesOrNo(mainWindow.Hwnd, string.Format(Resources.STR_INFO_StartBpOnSearch, BusinessProcessName, numOfResults)))
                                {
                                    return;
                                }
                                // The missing-right error is shown only after the user has agreed.
                                if (!hasRight)
                                {
                                    MessageBoxUtil.ShowException(mainWindow.Hwnd, new ObnevioRepositoryException(9507));
                                    return;
                                }
                            }
                            else
                            {
                                var dlgParent = RetrieveConfirmDialogParent(mainWindow, results);
                                WindowManageUtil.ForceForegroundWindow(dlgParent);
                                if (!MessageBoxUtil.ShowYesOrNo(dlgParent, string.Format(Resources.STR_INFO_StartBpOnSearch_Single, BusinessProcessName, numOfResults)))
                                {
                                    return;
                                }
                                if (!hasRight)
                                {
                                    MessageBoxUtil.ShowException(dlgParent, new ObnevioRepositoryException(9507));
                                    return;
                                }
                            }

                            // ShowUI false starts the process without the client's own dialog, so
                            // the balloon below is the only feedback.
                            StartBusinessProcessOptions startBP = new StartBusinessProcessOptions()
                            {
                                BusinessProcessName = BusinessProcessName,
                                ShowUI = false,
                            };
                            mainWindow.StartBusinessProcess(results, startBP);
                            if (numOfResults > 1)
                            {
                                context.ShowBalloonNotification(string.Format(Resources.STR_ACTION_STARTBP_COMPLETE, numOfResults));
                            }
                            else
                            {
                                context.ShowBalloonNotification(string.Format(Resources.STR_ACTION_STARTBP_COMPLETE_SINGLE, numOfResults));
                            }
                        }
                    }
                }
            }
            else
                log.Info("the query is empty");
        }

        /// <summary>
        /// Returns true only when a session can be opened and it has the PerformQuick feature
        /// right. Every exception, including the one thrown for a missing right, is caught here and
        /// shown in a message box on the UI thread, and the method then returns false. The out
        /// values are null unless TryGetSession fills them.
        /// </summary>
        private bool TestHasSearchRight(FlowContext context, out string samlToken, out string cloudServerHost)
        {
            samlToken = null;
            cloudServerHost = null;
            try
            {
                Session session;
                if (TryGetSession(context, true, out session, out samlToken, out cloudServerHost))
                {
                    // The session is disposed even when the missing-right exception is thrown.
                    using (session)
                    {
                        if (!session.HasAllFeatureRights(FeatureRights.PerformQuick))
                        {
                            // That certain user does not have search right
                            throw new LFCServiceException(CALDADORServiceErrorCode.NoSearchRight);
                        }
                    }
                    return true;
                }
            }
            catch (ArgumentException ex)
            {
                context.InvokeOnUIThread(() => MessageBoxUtil.ShowException(context.ContextWindow, ex), true);
            }
            catch (AccessDeniedException ex)
            {
                context.InvokeOnUIThread(() => MessageBoxUtil.ShowException(context.ContextWindow, ex), true);
            }
            catch (Exception ex)
            {
                log.Error("error to read authentication info", ex);
                context.InvokeOnUIThread(() => MessageBoxUtil.ShowException(context.ContextWindow, ex), true);
            }
            return false;
        }

        /// <summary>
        /// Adds each hit as a workflow starting entry, using the configured Repository and
        /// LFServer. It also turns on the workflow confirm dialog, owned by the window chosen in
        /// RetrieveConfirmDialogParent.
        /// </summary>
        private void StoreSearchResult(FlowContext context, List<int> entries, MainWindow mainWindow)
        {
            context.ShowWorkflowConfirmDialog = true;
            context.ConfirmDialogOwnerHwnd = RetrieveConfirmDialogParent(mainWindow, entries);
            foreach (var entry in entries)
            {
                var entryData = new WfInstanceEntryData() { Id = entry, Repository = Repository, Server = LFServer };
                context.AddWorkflowStartingEntry(entryData);
            }
        }

        /// <summary>
        /// A document viewer becomes the parent only when there is exactly one hit, OpenIfOneResult
        /// is set and that entry's viewer is found; otherwise the main window is used.
        /// </summary>
        private IntPtr RetrieveConfirmDialogParent(MainWindow mainWindow, List<int> searchResults)
        {
            if (searchResults == null || searchResults.Count == 0)
            {
                return mainWindow.Hwnd;
            }
            else if (searchResults.Count == 1 && OpenIfOneResult)
            {
                if (GetOpenedDocViewerHandle(searchResults[0], out var docViewerHwnd))
                {
                    return docViewerHwnd;
                }
                else
                    return mainWindow.Hwnd;
            }
            else
            {
                return mainWindow.Hwnd;
            }
        }

        /// <summary>
        /// Searches every open document viewer for one showing entryId and returns the first match.
        /// If none is found, hwnd is zero and the result is false.
        /// </summary>
        private bool GetOpenedDocViewerHandle(int entryId, out IntPtr hwnd)
        {
            using (ClientManager mgr = new ClientManager())
            {
                var clients = mgr.GetAllClientWindows(ClientWindowType.DocumentViewer);
                foreach (DocumentViewer client in clients)
                {
                    if (client != null && client.GetDocumentId() == entryId)
                    {
                        hwnd = client.Hwnd;
                        return true;
                    }
                }
            }
            log.Debug(string.Format("Cannot find Lf document viewer of entry {0}", entryId));
            hwnd = IntPtr.Zero;
            return false;
        }
    }
}
