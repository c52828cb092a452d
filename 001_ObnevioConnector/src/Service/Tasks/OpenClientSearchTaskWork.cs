/*
 * Waits for commands from the task flow and carries them out in the desktop client: opening an
 * entry, or showing a result dialog for a search with several hits. Each client action first tries
 * to reuse a running client main window connected to the same repository as the same user. A new
 * client instance is launched only if no window works, with login options built from the
 * ICredentialRequiredHandler. Search display settings come from OpenLFClient, and the dialog is
 * given the ISearchResultsProvider.
 */
using Obnevio.ClientAutomation;
using Obnevio.Connector.Configuration;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Exceptions;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Service.Tasks
{
    class OpenClientSearchTaskWork : ISearchResultHandler, IWork
    {
        private TaskFlowContext _taskFlowContext;
        private OpenLFClient _openLFClient;
        /// <summary>
        /// Supplies repository, user, server, port and authentication mode, both for matching
        /// running clients and for launching a new one.
        /// </summary>
        private ICredentialRequiredHandler _credentialHandler;
        private ISearchResultsProvider _resultsProvider;

        /// <summary>
        /// Decides which windows may be reused, whether a new client starts hidden, and which
        /// client call is made.
        /// </summary>
        private enum ClientAction
        {
            OpenDocument,
            OpenFolder,
            Search
        }

        public OpenClientSearchTaskWork(TaskFlowContext taskFlowContext, OpenLFClient openLFClient, ICredentialRequiredHandler credentialHandler, ISearchResultsProvider resultProvider)
        {
            _taskFlowContext = taskFlowContext;
            _openLFClient = openLFClient;
            _credentialHandler = credentialHandler;
            _resultsProvider = resultProvider;
        }

        public string WorkName { get { return ""; } }

        /// <summary>
        /// The loop has no normal exit. It ends only by an exception, such as
        /// CALDADORFlowBreakException once the flow is canceled.
        /// </summary>
        public bool Execute(FlowContext context)
        {

            log.Info("start");

            // Holds the notification that was showing before the current command. It is sent again
            // at the top of the next pass, so the display returns to it after the launching
            // notice.
            ITaskNotification lastNotification = null;

            while (true)
            {
                if (lastNotification != null)
                {
                    _taskFlowContext.Notify(lastNotification);
                }
                // Cancelation is checked after every wait, so a cancel raised while waiting ends
                // the work before any command runs.
                ITaskCommand command = _taskFlowContext.WaitForNextCommand();
                if (_taskFlowContext.IsCanceled)
                {
                    throw new CALDADORFlowBreakException();
                }

                // Commands of any other type are ignored; the loop then re-sends the saved
                // notification and waits again.
                if (command is OpenClientEntryComand)
                {
                    lastNotification = _taskFlowContext.GetLastNotification();
                    _taskFlowContext.Notify(new LaunchingNotification());
                    HandleOpenEntryCommand(command as OpenClientEntryComand);
                }
                else if (command is OpenClientSearchCommand)
                {
                    lastNotification = _taskFlowContext.GetLastNotification();
                    _taskFlowContext.Notify(new LaunchingNotification());
                    HandleOpenSearchCommand(command as OpenClientSearchCommand, context);
                }
            }
        }



        /// <summary>
        /// Null is ignored.
        /// </summary>
        public void HandleOpenEntryCommand(OpenClientEntryComand command)
        {
            if (command == null)
            {
                return;
            }
            HandleClientAction(command.IsFolder ? ClientAction.OpenFolder : ClientAction.OpenDocument, command.EntryIdToOpen, "");
        }

        /// <summary>
        /// Shows the result dialog modally on the UI thread. The view model gets the results
        /// provider and this object as its ISearchResultHandler. Returns true only when the dialog
        /// closes with a true result; false or null count as a cancel. Execute does not use the
        /// return value.
        /// </summary>
        private bool HandleOpenSearchCommand(OpenClientSearchCommand command, FlowContext context)
        {
            log.Info("launch search result dialog");

            var model = new CALDADORAutoSearchResultDialogViewModel(_resultsProvider, this);
            return context.InvokeOnUIThread(() =>
            {
                CALDADORAutoSearchResultDialog dialog = new CALDADORAutoSearchResultDialog(model);
                var wih = new WindowInteropHelper(dialog);
                // WorkingWindow is a native window handle; making it the owner keeps the WPF
                // dialog tied to that window.
                wih.Owner = new IntPtr(context.WorkingWindow);
                bool? result = dialog.ShowDialog(); 
                if (result == true)
                {
                    return true;
                }
                // user cancels
                return false;
            }, false);
        }

        public void HandleOpenEntry(int entryID, bool isFolder)
        {
            HandleClientAction(isFolder ? ClientAction.OpenFolder : ClientAction.OpenDocument, entryID, "");
        }

        public void HandleOpenSearch(string query)
        {
            HandleClientAction(ClientAction.Search, 0, query);
        }

        /// <summary>
        /// Works in two stages. First it scans every running client instance for a main window
        /// whose current repository and user match; the first window where DoClientAction succeeds
        /// ends the call. If no window matches, or every attempt throws, a new client is launched
        /// with ConstructLaunchOptions and the action runs on its main window.
        /// </summary>
        private void HandleClientAction(ClientAction action, int entryId, string query)
        {
            using (ClientManager cm = new ClientManager())
            {
                string userName = _credentialHandler.UserName;
                if (String.IsNullOrEmpty(userName))
                {
                    userName = GetDomainAccount();
                }

                foreach (ClientInstance ci in cm.GetAllClientInstances())
                {
                    using (ci)
                    {
                        foreach (ClientWindow cw in ci.GetAllClientWindows())
                        {
                            // Only main windows have a repository connection to compare; other
                            // client windows are skipped.
                            MainWindow window = cw as MainWindow;
                            if (window == null)
                            {
                                continue;
                            }
                            RepositoryConnection conn = window.GetCurrentRepository();
                            if (CanReuseConnection(conn, _credentialHandler.Repository, userName))
                            {
                                log.Info("reuse existing client instance");
                                // Opening a folder or running a search needs a visible window, but
                                // a document can be opened from a hidden one.
                                if (action == ClientAction.OpenFolder || action == ClientAction.Search)
                                {
                                    if (!Methods.IsWindowVisible(window.Hwnd)) 
                                    {
                                        continue; // only the visible window can be reused.
                                    }
                                }

                                // A failure on one window is swallowed so the scan goes on to the
                                // next window, and then to launching a new client.
                                try
                                {
                                    DoClientAction(window, action, entryId, query);
                                    return;
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }


            }

            using (ClientManager mcm = new ClientManager())
            {
                log.Info("launching new client instance");
                MainWindow window = null;
                ClientInstance clientInstance = null;
                try
                {
                    LaunchOptions options = ConstructLaunchOptions(action, entryId, query);
                    // For folders the launch already sets InitialFolderId, but the action is still
                    // applied to the returned window afterwards.
                    clientInstance = mcm.LogIn(options, out window);
                    if (clientInstance != null)
                    {
                        log.Info("a new client instance is created");
                    }
                    // Without a main window nothing can be done, and the method returns without
                    // raising an error.
                    if (window == null)
                    {
                        log.Info("there is an error when logging in the client, the main window could not be retrieved");
                        return;
                    }
                    DoClientAction(window, action, entryId, query);
                    return;
                }
                catch (Exception ex)
                {
                    log.Error("there is an error from CAT", ex);
                    // A message that mentions the client version, a missing file, or a
                    // Win32Exception with the error code tested below is mapped to
                    // CompatibleLFClientNotFound. Any other exception is rethrown unchanged.
                    if (ex.Message.Contains("Obnevio client version") || ex is FileNotFoundException)
                    {
                        throw new CALDADORServiceException(CALDADORServiceErrorCode.CompatibleLFClientNotFound);
                    }
                    else if (ex is Win32Exception win32Ex)
                    {
                        if (win32Ex.ErrorCode == -2147467259)
                        {
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.CompatibleLFClientNotFound);
                        }
                    }
                    throw;
                }
                finally
                {

                    // Disposes the new instance's handle on every path, after either the action or
                    // the error mapping.
                    if (clientInstance != null) clientInstance.Dispose();
                }
            }
        }

        /// <summary>
        /// A search uses the OpenLFClient display settings and does not fetch results eagerly.
        /// Folder and search actions bring the window to the foreground; opening a document does
        /// not.
        /// </summary>
        private void DoClientAction(MainWindow window, ClientAction action, int entryId, string query)
        {
            if (action == ClientAction.Search)
            {
                log.Info("reuse existing client instance");
                SearchOptions sp = new SearchOptions();
                sp.EagerlyRetrieveResults = false;
                sp.NewWindow = _openLFClient.ShowInNewWindow;
                sp.OpenIfOneResult = _openLFClient.OpenIfOneResult;
                sp.Query = query;
                sp.LeftPaneDisplay = _openLFClient.ShowSearchPane ? LeftPane.SEARCH_PANE : LeftPane.NONE;
                log.InfoFormat("run query {0}", query);
                window.LaunchSearch(sp);
                WindowManageUtil.ForceForegroundWindow(window.Hwnd);
            }
            else if (action == ClientAction.OpenDocument)
            {
                window.OpenDocumentById(entryId, new OpenOptions());
            }
            else if (action == ClientAction.OpenFolder)
            {
                window.SetCurrentFolder(entryId);
                WindowManageUtil.ForceForegroundWindow(window.Hwnd);
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The entry id is passed only as the initial folder and the query not at all, because
        /// DoClientAction applies them after login.
        /// </summary>
        private LaunchOptions ConstructLaunchOptions(ClientAction action, int entryId, string query)
        {
            var options = new LaunchOptions();
            // A client launched only to open a document starts hidden; folder and search launches
            // start visible and maximized.
            options.HiddenWindow = action == ClientAction.OpenDocument;
            options.Position = WindowPosition.MAXIMIZED;
            options.RepositoryName = _credentialHandler.Repository;
            // Port 0 leaves the server name bare. With server "srv" and port 8080, the name
            // becomes "srv:8080".
            if (_credentialHandler.Port == 0)
            {
                options.ServerName = _credentialHandler.LFServer;
            }
            else
            {
                options.ServerName = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", _credentialHandler.LFServer, _credentialHandler.Port);
            }
            options.ShowSplashScreen = true;
            // Windows authentication is the default. It stays in force when WindowsAuth is set,
            // and when a cloud or directory session request fails.
            options.AuthenticationMode = AuthenticationMode.Windows;
            if (_credentialHandler.IsCloud)
            {
                // The session serves only to get the SAML token and cloud host, so it is disposed
                // at once. The cloud host then serves as both server name and repository name.
                if (_credentialHandler.TryGetSession(out var session, out var samlToken, out var cloudServerHost))
                {
                    using (session)
                    {
                    }
                    options.AuthenticationMode = AuthenticationMode.Cloud;
                    options.SAML = samlToken;
                    options.ServerName = cloudServerHost;
                    options.RepositoryName = cloudServerHost;
                }
            }
            else
            {
                if (!_credentialHandler.WindowsAuth)
                {
                    // Directory authentication passes a SAML token like the cloud case, but keeps
                    // the configured server and repository.
                    if (_credentialHandler.LFDSAuth)
                    {
                        if (_credentialHandler.TryGetSession(out var session, out var samlToken, out var cloudServerHost))
                        {
                            using (session)
                            {
                            }
                            options.AuthenticationMode = AuthenticationMode.SAML;
                            options.SAML = samlToken;
                        }
                    }
                    else
                    {
                        // The SecureString password is turned into a plain string because
                        // LaunchOptions.Password takes a string.
                        options.UserName = _credentialHandler.UserName;
                        var secureString = _credentialHandler.Password;
                        var unsecuredPassword = StringUtils.GetStringFromSecureString(secureString);
                        options.Password = unsecuredPassword;
                    }
                }
            }

            if (action == ClientAction.OpenFolder)
            {
                options.InitialFolderId = entryId;
            }
            return options;
        }

        private string GetDomainAccount()
        {
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>
        /// A window is reusable only when both its repository name and its user name match,
        /// ignoring case, so "Repo" and "repo" match. A window with no current repository never
        /// matches.
        /// </summary>
        private bool CanReuseConnection(RepositoryConnection connection, string repository, string userName)
        {
            if (connection == null)
            {
                return false;
            }
            if (String.Compare(connection.RepositoryName, repository, true) != 0)
            {
                return false;
            }

            if (String.Compare(connection.UserName, userName, true) != 0)
            {
                return false;
            }

            return true;
        }

        private readonly static LogWrapper log = LogWrapper.GetLogger("Svc.OpenLFClientResultTaskWork");

    }
}
