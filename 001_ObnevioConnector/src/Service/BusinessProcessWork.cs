/*
 * Base for steps that reach a repository. The constructor reads the step's connection and process
 * attributes, and TryGetSession or GetAutoLoginSession turn them into a signed-in Session.
 * SearchWithRA runs a search on that session, and StartBusinessProcess launches the configured
 * process on chosen entries. Every sign-in first goes through AutoLogIn, which picks the cloud,
 * Windows, directory-server or name-and-password path and throws ObnevioRepositoryException 9010
 * when it has nothing to sign in with. Only that error leads to the prompting loop. UserName and
 * Password are filled as a side effect of a sign-in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows.Forms;
using System.Windows.Interop;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service.Tasks;
using Obnevio.Connector.Utils;
using Obnevio.LoginWinFormsUserControl;
using Obnevio.RepositoryAccess;
using Obnevio.SecurityTokenService;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Base of the works that talk to the repository: the connection attributes of the step, the
    /// sign-in, the search and the start of the step's business process. Windows authentication
    /// signs in by itself; a cloud or directory-server sign-in is kept in AuthenticationUtil, a
    /// user name and password for the same server and repository here, while the program runs.
    /// </summary>
    internal abstract class BusinessProcessWork : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.BusinessProcessWork");
        /// <summary>
        /// Static, so every instance shares it, and keyed by SignInKey with case ignored. A
        /// password typed for one step is reused by any later step on the same server and
        /// repository, e.g. "LF01\Main" and "lf01\main" share an entry. Every read and write locks
        /// on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, NetworkCredential> _signIns = new Dictionary<string, NetworkCredential>(StringComparer.OrdinalIgnoreCase);
        private readonly List<LFCElementDef> _parameters;

        protected BusinessProcessWork(LFCStepDef stepDef)
        {
            // Unknown attribute names are ignored, and a repeated name overwrites the earlier
            // value. Convert.ToInt32 and Convert.ToBoolean throw on text they cannot parse, so a
            // malformed port or flag fails construction. An empty port becomes 0, which
            // Registration turns into the protocol default.
            foreach (LFCAttributeDef attribute in stepDef.Attributes)
            {
                if (attribute.Name == BuiltInConstant.LFServer)
                    LFServer = attribute.Value;
                else if (attribute.Name == BuiltInConstant.LFRepository)
                    Repository = attribute.Value;
                else if (attribute.Name == BuiltInConstant.LFPort)
                    Port = string.IsNullOrEmpty(attribute.Value) ? 0 : Convert.ToInt32(attribute.Value);
                else if (attribute.Name == BuiltInConstant.UseSSL)
                    IsSSL = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.WindowsAuth)
                    WindowsAuth = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.LFRepositoryType)
                    IsCloud = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.LFDSAuth)
                    LFDSAuth = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.LFDSAddress)
                    LFDSAddress = attribute.Value;
                else if (attribute.Name == BuiltInConstant.LFDSRealm)
                    LFDSRealm = attribute.Value;
                else if (attribute.Name == BuiltInConstant.BusinessProcessName)
                    BusinessProcessName = attribute.Value;
            }
            // Only the mappings are kept here; names and values are read and substituted by
            // GetParameterValues at start time.
            _parameters = stepDef.Elements.FindAll(e => e.Name == BuiltInConstant.WFParameterMapping);
        }

        public string LFServer { get; private set; }

        public string Repository { get; private set; }

        public int Port { get; private set; }

        public bool IsSSL { get; private set; }

        public bool IsCloud { get; private set; }

        public bool WindowsAuth { get; private set; }

        public bool LFDSAuth { get; private set; }

        /// <summary>
        /// The directory server's token service; empty: the one the repository server names.
        /// </summary>
        public string LFDSAddress { get; private set; }

        public string LFDSRealm { get; private set; }

        /// <summary>
        /// Set by a sign-in with user name and password, or to the cloud account: not part of the
        /// step.
        /// </summary>
        public string UserName { get; private set; }

        public SecureString Password { get; private set; }

        public string BusinessProcessName { get; private set; }

        public abstract string WorkName { get; }

        public abstract bool Execute(FlowContext context);

        /// <summary>
        /// For example, server "lf01" and repository "Main" give the key "lf01\Main".
        /// </summary>
        private string SignInKey => LFServer + "\\" + Repository;

        /// <summary>
        /// Same as the overload below with prompt set to true.
        /// </summary>
        public bool TryGetSession(FlowContext context, out Session session, out string samlToken, out string cloudServerHost)
        {
            return TryGetSession(context, true, out session, out samlToken, out cloudServerHost);
        }

        /// <summary>
        /// Signs in by itself when it can; otherwise, with prompt, asks with the sign-in dialog of
        /// the step's kind of sign-in until it succeeds (true) or the user cancels (false). The
        /// SAML token is that of a cloud or directory-server sign-in, the host that of the cloud
        /// repository. Windows sign-in is never prompted for: its refusal is thrown.
        /// </summary>
        public bool TryGetSession(FlowContext context, bool prompt, out Session session, out string samlToken, out string cloudServerHost)
        {
            try
            {
                // AutoLogIn is always tried first, even without prompting. With prompt false,
                // every exception it throws, including 9010, goes to the caller.
                session = AutoLogIn(out samlToken, out cloudServerHost);
                return true;
            }
            catch (ObnevioRepositoryException e) when (e.ErrorCode == 9010 && prompt)
            {
                log.Info("sign-in needs credentials");
            }
            // Reached only after AutoLogIn reported 9010 and prompting is allowed. Any other
            // error, including a refused Windows sign-in turned into WindowsAuthFailed, has
            // already left the method.
            samlToken = null;
            cloudServerHost = null;
            bool failed = false;
            // The loop repeats only after an AccessDeniedException. A cancelled dialog returns
            // false at once, other exceptions propagate, and a forced termination ends the loop
            // with session null.
            while (!context.IsForceTerminated)
            {
                try
                {
                    // The dialog is chosen in the same order as in AutoLogIn: cloud first, then
                    // directory server, then user name and password.
                    if (IsCloud)
                        session = PromptCloud(context, out samlToken, out cloudServerHost);
                    else if (LFDSAuth)
                        session = PromptLFDS(context, out samlToken);
                    else
                        session = PromptPassword(context, failed);
                    return session != null;
                }
                catch (AccessDeniedException e)
                {
                    log.Error("sign-in refused", e);
                    // Only the password dialog reads this flag; it shows a retry notice before the
                    // form appears again.
                    failed = true;
                }
            }
            session = null;
            return false;
        }

        /// <summary>
        /// Signs in without asking: with the Windows account, or with the sign-in given earlier
        /// for this cloud, directory server or server and repository. Throws
        /// ObnevioRepositoryException 9010 when credentials are needed.
        /// </summary>
        public Session GetAutoLoginSession(FlowContext context)
        {
            // The token and host are discarded; callers that need them use TryGetSession.
            return AutoLogIn(out _, out _);
        }

        private Session AutoLogIn(out string samlToken, out string cloudServerHost)
        {
            samlToken = null;
            cloudServerHost = null;
            // The cloud path needs neither server nor repository, so it is handled before those
            // attributes are required.
            if (IsCloud)
            {
                Session cloud = NewSession();
                // Without a cached cloud sign-in there is nothing to reuse, so 9010 sends
                // TryGetSession to the cloud dialog.
                if (!AuthenticationUtil.TryGetCachedCloudSession(cloud, out AuthenticationUtil.CloudLoginData cached))
                    throw new ObnevioRepositoryException(9010);
                samlToken = cached.SamlToken;
                cloudServerHost = cached.Host;
                UserName = cloud.UserName;
                return cloud;
            }
            if (string.IsNullOrEmpty(LFServer))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.LFServerNotConfigured);
            if (string.IsNullOrEmpty(Repository))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.LFRepositoryNotConfigured);
            if (WindowsAuth)
            {
                try
                {
                    // A Windows refusal is rethrown as WindowsAuthFailed rather than
                    // AccessDeniedException. It therefore leaves TryGetSession as a service error
                    // and is never retried by its loop.
                    return LogIn(session => session.LogIn(Registration()));
                }
                catch (AccessDeniedException e)
                {
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowsAuthFailed, e);
                }
            }
            if (LFDSAuth)
            {
                // Each kept token for this token service is tried in turn, and a refused one is
                // only logged before the next is tried. When every token fails, or none is kept,
                // 9010 sends the caller to the directory-server dialog. LFDSTokenService may also
                // fill LFDSRealm here.
                foreach (LFCLFDSLoginData data in AuthenticationUtil.GetLFDSCredentials(LFDSTokenService()))
                {
                    try
                    {
                        Session session = LogIn(s => s.LogIn(Registration(), new Ticket(data.SamlToken)));
                        samlToken = data.SamlToken;
                        return session;
                    }
                    catch (AccessDeniedException e)
                    {
                        log.Error("kept directory-server token refused", e);
                    }
                }
                throw new ObnevioRepositoryException(9010);
            }
            // The lock covers only the lookup; the sign-in itself runs outside it.
            NetworkCredential saved;
            lock (_signIns)
                _signIns.TryGetValue(SignInKey, out saved);
            if (saved == null)
                throw new ObnevioRepositoryException(9010);
            // The saved credential becomes this work's UserName and Password, so a later password
            // dialog opens with that name filled in.
            UserName = saved.UserName;
            Password = saved.SecurePassword;
            return LogIn(session => session.LogIn(UserName, StringUtils.GetStringFromSecureString(Password), Registration()));
        }

        private RepositoryRegistration Registration()
        {
            // A configured port wins, and 0 means the protocol default. For example, port 0 with
            // SSL gives 443 and without SSL gives 80. The same value is passed as both port
            // arguments.
            int port = Port != 0 ? Port : IsSSL ? 443 : 80;
            RepositoryRegistration registration = new RepositoryRegistration(LFServer, Repository, port, port);
            registration.UseTls = IsSSL;
            return registration;
        }

        private static Session NewSession()
        {
            Session session = new Session();
            // Every session this class opens carries the connector's application name.
            session.ApplicationName = BuiltInConstant.ApplicationName;
            return session;
        }

        private Session LogIn(Action<Session> logIn)
        {
            Session session = NewSession();
            try
            {
                logIn(session);
                return session;
            }
            catch (ObnevioRepositoryException e) when (e.ErrorCode == 9003)
            {
                // Only 9003 is mapped, to RepositoryNotFound with the repository name. Other
                // repository errors and AccessDeniedException pass through unchanged; the latter
                // reaches TryGetSession's retry loop.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.RepositoryNotFound, e, Repository);
            }
        }

        /// <summary>
        /// The token service of the directory server: the step's, else the one the repository
        /// server names (then its realm too).
        /// </summary>
        private string LFDSTokenService()
        {
            // A configured address is returned as it is, and the realm is left unchanged.
            if (!string.IsNullOrEmpty(LFDSAddress))
                return LFDSAddress;
            // Otherwise the repository server is asked for its directory server, and is refreshed
            // first when its information is incomplete. Its realm fills LFDSRealm only when the
            // step gave none, and that value stays for later calls.
            Server server = new Server(LFServer);
            server.IsConnectionSecure = IsSSL;
            if (!server.IsComplete)
                server.Refresh();
            if (string.IsNullOrEmpty(LFDSRealm))
                LFDSRealm = server.LfdsRealm;
            // Anything from the first colon on is dropped before https and the /LFDSSTS path are
            // added. For example, a host name followed by :5049 keeps only the host name. A colon
            // at position 0, or no colon, keeps the whole address.
            int colon = server.LfdsAddress.IndexOf(':');
            return "https://" + (colon > 0 ? server.LfdsAddress.Substring(0, colon) : server.LfdsAddress) + "/LFDSSTS";
        }

        /// <summary>
        /// The repository's sign-in dialog for the user name and password; null when cancelled.
        /// </summary>
        private Session PromptPassword(FlowContext context, bool failed)
        {
            // The dialog is shown through context.InvokeOnUIThread, while the sign-in below runs
            // in this method.
            LFCLoginDialogWithServerRepoViewModel model = context.InvokeOnUIThread(() => AskPassword(context, failed));
            if (model == null)
                return null;
            UserName = model.User;
            Password = model.Password;
            Session session = LogIn(s => s.LogIn(UserName, StringUtils.GetStringFromSecureString(Password), Registration()));
            // The credential is saved only after LogIn returned, so a refused password is never
            // kept. The next AutoLogIn for the same server and repository reuses it without a
            // dialog.
            lock (_signIns)
                _signIns[SignInKey] = new NetworkCredential(UserName, Password);
            return session;
        }

        /// <summary>
        /// After a refused sign-in the user is told so first.
        /// </summary>
        private LFCLoginDialogWithServerRepoViewModel AskPassword(FlowContext context, bool failed)
        {
            if (failed)
                MessageBoxUtil.ShowInformation(context.ContextWindow, LocalResources.LFCDialogRes.Error_Login_Retry);
            LFCLoginDialogWithServerRepoViewModel model = new LFCLoginDialogWithServerRepoViewModel
            {
                RepositoryType = LFCRepositoryType.OnPremise,
                LFServer = LFServer,
                Repository = Repository,
                UseSSL = IsSSL,
                AuthenticationType = LFCAuthType.Obnevio,
                User = UserName
            };
            LFCLoginDialogWithServerRepo dialog = new LFCLoginDialogWithServerRepo(model);
            new WindowInteropHelper(dialog).Owner = context.ContextWindow;
            // ShowDialog returns a nullable bool, so both false and null count as a cancel and
            // give null.
            return dialog.ShowDialog() == true ? dialog.Model : null;
        }

        /// <summary>
        /// The directory server's sign-in dialog; the token it gives is kept. null when cancelled
        /// or when the directory server does not answer.
        /// </summary>
        private Session PromptLFDS(FlowContext context, out string samlToken)
        {
            samlToken = null;
            string sts = LFDSTokenService();
            LFCLFDSLoginData data = context.InvokeOnUIThread(() => AskLFDS(context, sts));
            if (data == null)
                return null;
            try
            {
                Session session = LogIn(s => s.LogIn(Registration(), new Ticket(data.SamlToken)));
                // The token is cached only after the repository accepted it. A refusal clears the
                // directory-server context and rethrows, so TryGetSession shows the dialog again.
                AuthenticationUtil.CacheLFDSCredentials(data.LFDSEndpoint, Repository, data.SamlToken);
                samlToken = data.SamlToken;
                return session;
            }
            catch (AccessDeniedException)
            {
                AuthenticationUtil.ClearLFDSContext();
                throw;
            }
        }

        private LFCLFDSLoginData AskLFDS(FlowContext context, string sts)
        {
            // When CheckLFDSVersion returns false no dialog is shown, and the null that follows is
            // treated by TryGetSession as a cancel.
            if (!AuthenticationUtil.CheckLFDSVersion(sts, context.ContextWindow))
                return null;
            LFCLFDSLoginData data = new LFCLFDSLoginData();
            LFCLoginDialogWithLFDS dialog = new LFCLoginDialogWithLFDS(data, sts, LFDSRealm);
            new WindowInteropHelper(dialog).Owner = context.ContextWindow;
            return dialog.ShowDialog() == true ? data : null;
        }

        /// <summary>
        /// The cloud sign-in dialog; the session it gives is kept. null when cancelled.
        /// </summary>
        private Session PromptCloud(FlowContext context, out string samlToken, out string cloudServerHost)
        {
            samlToken = null;
            cloudServerHost = null;
            AcsLoginData data = context.InvokeOnUIThread(() => AskCloud(context));
            if (data == null)
                return null;
            ServiceEndpoint endpoint = data.ServiceEndpoints.LfsEndpoints.FirstOrDefault();
            Session session = NewSession();
            // The session signs in to the host of the first LFS endpoint. That host is cached with
            // the SAML token and read back by AutoLogIn's cloud path.
            session.LogIn(endpoint.Uri.Host, new CloudTicket(data.SessionKey, data.ServiceEndpoints.AcsEndpoint));
            AuthenticationUtil.CacheCloudCredentials(data.SamlToken, endpoint.Uri.Host);
            samlToken = data.SamlToken;
            cloudServerHost = endpoint.Uri.Host;
            UserName = session.UserName;
            return session;
        }

        private static AcsLoginData AskCloud(FlowContext context)
        {
            using (LFCACSWinformLoginDialog dialog = new LFCACSWinformLoginDialog(AuthenticationUtil.UseACSCachedLogin, AuthenticationUtil.ACSHostCached))
            {
                if (dialog.ShowDialog(new Win32Window(context.ContextWindow)) != DialogResult.OK)
                    return null;
                // Records that a cloud sign-in succeeded and which access-control host it used;
                // both are passed to the next dialog's constructor.
                AuthenticationUtil.UseACSCachedLogin = true;
                AuthenticationUtil.ACSHostCached = dialog.AcsLoginData.ServiceEndpoints.AcsEndpoint.Host;
                return dialog.AcsLoginData;
            }
        }

        /// <summary>
        /// Signs in once to learn whether the sign-in works; the token and host are those a
        /// client launch needs.
        /// </summary>
        public bool TestAuthentication(FlowContext context, out string samlToken, out string cloudServerHost)
        {
            Session session;
            if (!TryGetSession(context, out session, out samlToken, out cloudServerHost))
                return false;
            // The session only proves that the sign-in works. It is disposed at once, while the
            // token and host go out to the caller.
            session.Dispose();
            return true;
        }

        /// <summary>
        /// Runs the search with the user's search settings and waits for it (timeout in ms, 300000
        /// when 0 or less); the hits are sorted by relevance, best first.
        /// </summary>
        public SearchResultListing SearchWithRA(Session session, FlowContext context, Search search, int timeout)
        {
            CALDADORSearchOptions options = new CALDADORSearchOptions();
            options.LoadFromUserAttribute(session);
            // The collation is replaced only when the user turned off the default; the other
            // search options are always assigned.
            if (!options.UseDefaultCollation)
                search.ComparisonCollationRule = options.ComparisonCollationRule;
            search.ContextHitLength = options.ContextHitLength;
            search.FullTextSearchResultLimit = options.FullTextSearchResultLimit;
            search.FuzzyFactor = options.FuzzyFactor;
            search.FuzzyType = options.FuzzyType;
            search.IsStemmingEnabled = options.IsStemmingEnabled;
            search.WillIncludeShortcuts = options.WillIncludeShortcuts;

            LongOperation operation = search.BeginRun(false);
            // The loop polls every 200 ms while counting down from the timeout. After each sleep
            // it checks an error code, then termination, then the timeout. For example, a timeout
            // of 1000 throws after the seventh sleep, about 1.4 s, when countDown has reached
            // -200.
            for (int countDown = timeout <= 0 ? 300000 : timeout; !operation.IsCompleted; countDown -= 200)
            {
                operation.Refresh();
                System.Threading.Thread.Sleep(200);
                if (operation.ErrorCode != 0)
                    throw new ObnevioRepositoryException(operation.ErrorCode);
                if (context.IsForceTerminated)
                {
                    // The running search is cancelled before the terminated error is thrown.
                    operation.Cancel();
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.ActionTerminated);
                }
                if (countDown < 0)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.SearchRepositoryTimeout);
            }
            // Checked again because the loop can end on completion without its body seeing a
            // failure, e.g. when the operation is already complete at the first check.
            if (operation.ErrorCode != 0)
                throw new ObnevioRepositoryException(operation.ErrorCode);

            SearchListingSettings settings = new SearchListingSettings();
            settings.EntryFilter = EntryTypeFilter.EntryTypeFilterAll;
            settings.GroupByEntryType = options.GroupByEntryType;
            settings.IncludeShortcuts = options.WillIncludeShortcuts;
            settings.OmitOldVersions = options.OmitOldVersions;
            settings.SortColumn = new ColumnSpecifier(SystemColumn.Relevance);
            settings.SortDirection = SortDirection.Descending;
            // Every SystemColumn value is added, so the listing carries all system columns.
            foreach (SystemColumn column in Enum.GetValues(typeof(SystemColumn)))
                settings.AddColumn(column);
            return search.GetResultListing(settings);
        }

        /// <summary>
        /// Starts the step's business process on the entries, with the step's parameters.
        /// </summary>
        public void StartBusinessProcess(FlowContext context, Session session, List<int> entryIds)
        {
            StartBusinessProcess(context, session, entryIds, BusinessProcessName, _parameters);
        }

        /// <summary>
        /// 20095 without a name, 20094 when the user may start no process of that name. The
        /// parameter values are token-substituted; the start is told in a balloon.
        /// </summary>
        internal static void StartBusinessProcess(FlowContext context, Session session, List<int> entryIds, string name, List<LFCElementDef> parameters)
        {
            if (string.IsNullOrEmpty(name))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotConfig);
            BusinessProcessInfo process;
            // When several processes share the name, only the first one the reader yields is used.
            using (BusinessProcessInfoReader reader = BusinessProcess.EnumByName(name, session))
                process = reader.FirstOrDefault();
            if (process == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotFound, name);
            log.InfoFormat("start business process {0} on {1} entries", name, entryIds.Count);
            BusinessProcess.Start(process.Id, entryIds, GetParameterValues(context, parameters), session);
            // The single-entry text is used only for exactly one entry; zero or many entries take
            // the plural text, with the count formatted in.
            context.ShowBalloonNotification(string.Format(entryIds.Count > 1 ? Resources.STR_ACTION_STARTBP_COMPLETE : Resources.STR_ACTION_STARTBP_COMPLETE_SINGLE, entryIds.Count));
        }

        /// <summary>
        /// WFParameterMapping elements to name and values; a single-valued parameter keeps its first value.
        /// </summary>
        internal static Dictionary<string, List<string>> GetParameterValues(FlowContext context, List<LFCElementDef> parameters)
        {
            TokenUtility tokenUtility = new TokenUtility(context);
            // Names ignore case, so a later mapping whose name differs only in case replaces the
            // earlier one.
            Dictionary<string, List<string>> values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (LFCElementDef element in parameters)
            {
                LFCAttributeDef name = element.Attributes.Find(a => a.Name == BuiltInConstant.WFParameterName);
                LFCAttributeDef multi = element.Attributes.Find(a => a.Name == BuiltInConstant.WFParameterIsMultiValue);
                // A mapping with no name, or an empty one, is skipped without error.
                if (name == null || string.IsNullOrEmpty(name.Value))
                    continue;
                // Each WFParameterValue attribute is token-substituted in order. For example,
                // three values on a mapping whose multi-value flag is missing or false keep only
                // the first, and a mapping with no values keeps an empty list.
                List<string> list = element.Attributes.Where(a => a.Name == BuiltInConstant.WFParameterValue)
                    .Select(a => tokenUtility.SubstituteTokens(a.Value, true)).ToList();
                if ((multi == null || !StringUtils.GetBooleanValue(multi.Value, false)) && list.Count > 1)
                    list.RemoveRange(1, list.Count - 1);
                values[name.Value] = list;
            }
            return values;
        }
    }
}
