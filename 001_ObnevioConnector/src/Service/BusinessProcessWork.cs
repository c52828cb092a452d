using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Windows.Forms;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service.Tasks;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Base of the works that talk to the repository: the connection attributes of the step, the
    /// sign-in, the search and the start of the step's business process. Windows authentication
    /// signs in by itself; other sign-ins use the user name and password given at the prompt,
    /// which are kept for the same server and repository while the program runs.
    /// </summary>
    internal abstract class BusinessProcessWork : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.BusinessProcessWork");
        private static readonly Dictionary<string, NetworkCredential> _signIns = new Dictionary<string, NetworkCredential>(StringComparer.OrdinalIgnoreCase);
        private readonly List<LFCElementDef> _parameters;

        protected BusinessProcessWork(LFCStepDef stepDef)
        {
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
                else if (attribute.Name == BuiltInConstant.BusinessProcessName)
                    BusinessProcessName = attribute.Value;
            }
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
        /// Set by the sign-in: not part of the step.
        /// </summary>
        public string UserName { get; private set; }

        public SecureString Password { get; private set; }

        public string BusinessProcessName { get; private set; }

        public abstract string WorkName { get; }

        public abstract bool Execute(FlowContext context);

        private string SignInKey => LFServer + "\\" + Repository;

        public bool TryGetSession(FlowContext context, out Session session, out string samlToken, out string cloudServerHost)
        {
            return TryGetSession(context, true, out session, out samlToken, out cloudServerHost);
        }

        /// <summary>
        /// Signs in by itself when it can; otherwise, with prompt, asks for the user name and
        /// password until the sign-in succeeds (true) or the user cancels (false). Windows
        /// sign-in is never prompted for: its refusal is thrown.
        /// </summary>
        public bool TryGetSession(FlowContext context, bool prompt, out Session session, out string samlToken, out string cloudServerHost)
        {
            samlToken = null;
            cloudServerHost = null;
            try
            {
                session = GetAutoLoginSession(context);
                return true;
            }
            catch (ObnevioRepositoryException e) when (e.ErrorCode == 9010 && prompt)
            {
                log.Info("sign-in needs credentials");
            }
            bool failed = false;
            while (AskForCredentials(context, failed))
            {
                try
                {
                    session = LogIn(UserName, Password);
                    lock (_signIns)
                        _signIns[SignInKey] = new NetworkCredential(UserName, Password);
                    return true;
                }
                catch (AccessDeniedException e)
                {
                    log.Error("sign-in refused", e);
                    failed = true;
                }
            }
            session = null;
            return false;
        }

        /// <summary>
        /// Signs in without asking: with the Windows account, or with the credentials given
        /// earlier for this server and repository. Throws ObnevioRepositoryException 9010 when
        /// credentials are needed.
        /// </summary>
        public Session GetAutoLoginSession(FlowContext context)
        {
            if (string.IsNullOrEmpty(LFServer))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.LFServerNotConfigured);
            if (string.IsNullOrEmpty(Repository))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.LFRepositoryNotConfigured);
            if (WindowsAuth)
            {
                UserName = Environment.UserName;
                try
                {
                    return LogIn(null, null);
                }
                catch (AccessDeniedException e)
                {
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.WindowsAuthFailed, e);
                }
            }
            NetworkCredential saved;
            lock (_signIns)
                _signIns.TryGetValue(SignInKey, out saved);
            if (saved == null)
                throw new ObnevioRepositoryException(9010);
            UserName = saved.UserName;
            Password = saved.SecurePassword;
            return LogIn(UserName, Password);
        }

        /// <summary>
        /// Windows sign-in when userName is null.
        /// </summary>
        private Session LogIn(string userName, SecureString password)
        {
            int port = Port != 0 ? Port : IsSSL ? 443 : 80;
            RepositoryRegistration registration = new RepositoryRegistration(LFServer, Repository, port, port);
            registration.UseTls = IsSSL;
            Session session = new Session();
            session.ApplicationName = BuiltInConstant.ApplicationName;
            try
            {
                if (userName == null)
                    session.LogIn(registration);
                else
                    session.LogIn(userName, StringUtils.GetStringFromSecureString(password), registration);
                return session;
            }
            catch (ObnevioRepositoryException e) when (e.ErrorCode == 9003)
            {
                throw new CALDADORServiceException(CALDADORServiceErrorCode.RepositoryNotFound, e, Repository);
            }
        }

        private bool AskForCredentials(FlowContext context, bool failed)
        {
            if (WindowsAuth || context.IsForceTerminated)
                return false;
            return context.InvokeOnUIThread(() =>
            {
                using (LFCLoginPromptDialog dialog = new LFCLoginPromptDialog(Repository, UserName, failed))
                {
                    if (dialog.ShowDialog(new Win32Window(context.ContextWindow)) != DialogResult.OK)
                        return false;
                    UserName = dialog.UserName;
                    Password = dialog.Password;
                    return true;
                }
            });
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
            if (!options.UseDefaultCollation)
                search.ComparisonCollationRule = options.ComparisonCollationRule;
            search.ContextHitLength = options.ContextHitLength;
            search.FullTextSearchResultLimit = options.FullTextSearchResultLimit;
            search.FuzzyFactor = options.FuzzyFactor;
            search.FuzzyType = options.FuzzyType;
            search.IsStemmingEnabled = options.IsStemmingEnabled;
            search.WillIncludeShortcuts = options.WillIncludeShortcuts;

            LongOperation operation = search.BeginRun(false);
            for (int countDown = timeout <= 0 ? 300000 : timeout; !operation.IsCompleted; countDown -= 200)
            {
                operation.Refresh();
                System.Threading.Thread.Sleep(200);
                if (operation.ErrorCode != 0)
                    throw new ObnevioRepositoryException(operation.ErrorCode);
                if (context.IsForceTerminated)
                {
                    operation.Cancel();
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.ActionTerminated);
                }
                if (countDown < 0)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.SearchRepositoryTimeout);
            }
            if (operation.ErrorCode != 0)
                throw new ObnevioRepositoryException(operation.ErrorCode);

            SearchListingSettings settings = new SearchListingSettings();
            settings.EntryFilter = EntryTypeFilter.EntryTypeFilterAll;
            settings.GroupByEntryType = options.GroupByEntryType;
            settings.IncludeShortcuts = options.WillIncludeShortcuts;
            settings.OmitOldVersions = options.OmitOldVersions;
            settings.SortColumn = new ColumnSpecifier(SystemColumn.Relevance);
            settings.SortDirection = SortDirection.Descending;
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
            using (BusinessProcessInfoReader reader = BusinessProcess.EnumByName(name, session))
                process = reader.FirstOrDefault();
            if (process == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotFound, name);
            log.InfoFormat("start business process {0} on {1} entries", name, entryIds.Count);
            BusinessProcess.Start(process.Id, entryIds, GetParameterValues(context, parameters), session);
            context.ShowBalloonNotification(string.Format(entryIds.Count > 1 ? Resources.STR_ACTION_STARTBP_COMPLETE : Resources.STR_ACTION_STARTBP_COMPLETE_SINGLE, entryIds.Count));
        }

        /// <summary>
        /// WFParameterMapping elements to name and values; a single-valued parameter keeps its first value.
        /// </summary>
        internal static Dictionary<string, List<string>> GetParameterValues(FlowContext context, List<LFCElementDef> parameters)
        {
            TokenUtility tokenUtility = new TokenUtility(context);
            Dictionary<string, List<string>> values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (LFCElementDef element in parameters)
            {
                LFCAttributeDef name = element.Attributes.Find(a => a.Name == BuiltInConstant.WFParameterName);
                LFCAttributeDef multi = element.Attributes.Find(a => a.Name == BuiltInConstant.WFParameterIsMultiValue);
                if (name == null || string.IsNullOrEmpty(name.Value))
                    continue;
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
