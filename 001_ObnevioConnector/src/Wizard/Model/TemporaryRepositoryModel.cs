/*
 * Holds the connection settings a wizard page collects for a repository, logs in with them, and
 * loads the repository's fields, templates, volumes and business processes into lists that other
 * wizard code reads through the provider interfaces. LoadGerneralOptions and
 * LoadBusinessProcessInfo both go through TryLogInAndGetSession. That method may first ask the
 * credential loader, then lets GetSession pick a cloud, Windows, LFDS or user-name login. Loaded
 * data stays cached until ClearSavedCredentials empties it. IsRepositoryChanged compares the
 * current settings with those seen on its previous call, so callers can tell when a reload is due.
 * The _generalOptionsLoaded flag is shared by both loaders and also decides whether the credential
 * loader is asked again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using System.Security.Principal;
using System.Windows.Forms;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;
using Obnevio.DocumentServices;
using Obnevio.LoginWinFormsUserControl;
using Obnevio.RepositoryAccess;
using Obnevio.SecurityTokenService;

namespace Obnevio.Connector.Wizard.Model
{
    internal class TemporaryRepositoryModel : IRepositoryProvider, ISearchSyntaxProvider, IBusinessProcessProvider
    {
        /// <summary>
        /// Parsed form of Server, refreshed by the Server setter; GetSession reads its Name and
        /// Port to build the repository registration.
        /// </summary>
        private LfServerName _serverName;
        /// <summary>
        /// True only after a load has finished; while true, TryLogInAndGetSession skips the
        /// credential loader.
        /// </summary>
        private bool _generalOptionsLoaded;
        private List<LFTemplateModel> _allTemplates;
        private List<LFFieldModel> _allFields;
        private List<LFVolumeModel> _allVolumes;
        /// <summary>
        /// Localized name maps keyed first by primary name, then by language; they are filled by
        /// LoadGerneralOptions before the Construct methods read them through GetLocalizedName.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _allTemplateLocalizedNames;
        private Dictionary<string, Dictionary<string, string>> _allFieldLocalizedNames;
        private Dictionary<string, Dictionary<string, string>> _allVolumeLocalizedNames;
        private ILoadCredential _loadCredential;
        /// <summary>
        /// Baseline recorded by the previous IsRepositoryChanged call, together with the two fields
        /// below.
        /// </summary>
        private string _lastServer;
        private string _lastRepo;
        private AuthenticationType _lastType;
        private LFCRepositoryType _repositoryType;
        /// <summary>
        /// Null until IsRepositoryChanged first runs, so the first call cannot report a repository
        /// type switch.
        /// </summary>
        private LFCRepositoryType? _lastRepositoryType;
        /// <summary>
        /// Static, so the value cached by the Language property is shared by every instance.
        /// </summary>
        private static string _language;

        public LFCRepositoryType RepositoryType
        {
            get => _repositoryType;
            set
            {
                if (_repositoryType == value) return;
                _repositoryType = value;
            }
        }

        private string _server;
        public string Server
        {
            get => _server;
            set
            {
                if (value == _server) return;
                _server = value;
                // Keeps _serverName in step with the raw text, so GetSession uses the host and
                // port from the latest value.
                _serverName.GetServerAndPort(value);
            }
        }
        public string Repository { get; set; }
        public bool UseSSL { get; set; }
        public AuthenticationType AuthType { get; set; }
        public string UserName { get; set; }
        public SecureString Password { get; set; }
        public string LFDSAddress { get; set; }
        public string LFDSRealm { get; set; }
        public IParentWindowProvider ParentWndProvider { get; set; }
        public TemporaryRepositoryModel(ILoadCredential loadCredential)
        {
            _loadCredential = loadCredential;
            _serverName = new LfServerName();
            _allTemplates = new List<LFTemplateModel>();
            _allFields = new List<LFFieldModel>();
            _allVolumes = new List<LFVolumeModel>();
            // get this info from the target repo when enter page
            UseNewSearchSyntax = true;
        }

        #region ISearchSyntaxProvider Members

        public bool UseNewSearchSyntax { get; set; }
        #endregion

        #region Implementation of IRepositoryProvider
        public event EventHandler<EventArgs> RepositoryChanged;
        event EventHandler<EventArgs> IRepositoryProvider.RepositoryChanged
        {
            // The explicit interface event forwards to the public RepositoryChanged field and
            // locks on the current delegate when one exists.
            add { if (RepositoryChanged != null) { lock (RepositoryChanged) { RepositoryChanged += value; } } else RepositoryChanged = value; }
            remove { if (RepositoryChanged != null) { lock (RepositoryChanged) { RepositoryChanged -= value; } } else RepositoryChanged = value; }
        }

        public bool SupportConnection => true;

        public bool GerneralOptionsLoaded => _generalOptionsLoaded;
        /// <summary>
        /// Reports whether the target changed since the previous call and stores the current
        /// settings as the new baseline. Example: a first call with Server "a" and Repository "r"
        /// stores both and returns false; after Repository becomes "s", the next call stores "s"
        /// and returns true; if only AuthType then differs, the saved user name, password and
        /// loaded data are cleared and false is returned.
        /// </summary>
        public bool IsRepositoryChanged()
        {
            // when switching from Cloud to OnPrem or otherwise
            if (_lastRepositoryType != null && _lastRepositoryType != _repositoryType)
            {
                // A switch between Cloud and OnPrem is reported before any name is compared.
                _lastRepositoryType = _repositoryType;
                return true;
            }
            _lastRepositoryType = _repositoryType;
            // Nothing has been recorded yet, so the current values become the baseline without
            // reporting a change.
            if (string.IsNullOrEmpty(_lastRepo) && string.IsNullOrEmpty(_lastServer))
            {
                _lastServer = Server;
                _lastRepo = Repository;
                _lastType = AuthType;
                return false;
            }

            // A differing server or repository counts as a change; this branch updates only the
            // two name baselines.
            if (!StringUtils.StringEqual(Repository, _lastRepo, true) || !StringUtils.StringEqual(Server, _lastServer, true))
            {
                _lastServer = Server;
                _lastRepo = Repository;
                return true;
            }
            // An auth-type change alone is not reported as a repository change, but the stored
            // credentials and cached data no longer fit it, so they are dropped.
            if (_lastType != AuthType)
            {
                _lastType = AuthType;
                ClearSavedCredentials();
            }
            return false;
        }
        /// <summary>
        /// Reloads fields, templates and volumes in one session. The lists are emptied first, so a
        /// refused or failed login leaves them empty with the loaded flag false.
        /// </summary>
        public void LoadGerneralOptions()
        {
            _allTemplates.Clear();
            _allFields.Clear();
            _allVolumes.Clear();

            try
            {
                Session session;
                if (!TryLogInAndGetSession(out session))
                {
                    _generalOptionsLoaded = false;
                    return;
                }

                // The flag stays false until all three enumerations finish; any exception is
                // swallowed by the empty catch, which can leave lists partly filled while the flag
                // is false.
                _generalOptionsLoaded = false;
                using (session)
                {
                    // get localized names
                    _allTemplateLocalizedNames = MetadataLocalizedNameUtil.GetAllTemplateLocalizedNames(session);
                    // All three name maps must be set before the enumerations below, because each
                    // Construct method looks names up in them.
                    _allFieldLocalizedNames = MetadataLocalizedNameUtil.GetAllFieldLocalizedNames(session);
                    _allVolumeLocalizedNames = MetadataLocalizedNameUtil.GetAllVolumeLocalizedNames(session);

                    // get all fields
                    foreach (IFieldInfo fieldInfo in Field.EnumAll(session))
                    {
                        FieldInfo fInfo = (FieldInfo)fieldInfo;
                        _allFields.Add(ConstructField(fInfo));
                    }

                    // get all templates
                    foreach (ITemplateInfo templateInfo in Template.EnumAll(false, session))
                    {
                        // Templates are built after fields because ConstructTemplate links each
                        // template field to an entry already in _allFields.
                        TemplateInfo tInfo = (TemplateInfo)templateInfo;
                        _allTemplates.Add(ConstructTemplate(tInfo));
                    }

                    // get all volumes
                    foreach (VolumeInfo v in Volume.EnumAll(VolumeReaderOptions.IncludeFolders | VolumeReaderOptions.IncludeDatabases | VolumeReaderOptions.IncludeUsers, session))
                    {
                        _allVolumes.Add(ConstructVolume(v));
                    }

                    _generalOptionsLoaded = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resets the user name, password and all loaded data, including business processes; with
        /// the flag false, the next login asks the credential loader again.
        /// </summary>
        public void ClearSavedCredentials()
        {
            UserName = null;
            Password = null;
            _generalOptionsLoaded = false;
            _allFields.Clear();
            _allTemplates.Clear();
            _allVolumes.Clear();
            AllBusinessProcesses = null;
        }

        public ICollection<LFTemplateModel> GetAllTemplate()
        {
            // The live list is returned, so callers see it emptied and refilled in place by later
            // loads.
            return _allTemplates;
        }

        public ICollection<LFFieldModel> GetAllFields()
        {
            return _allFields;
        }

        public ICollection<LFVolumeModel> GetAllVolumes()
        {
            return _allVolumes;
        }
        #endregion

        #region Private memebers
        /// <summary>
        /// Asks the credential loader only while nothing is loaded; if it refuses, false is
        /// returned with a null session. Exceptions from GetSession are shown in a message box over
        /// the parent window and turned into false.
        /// </summary>
        private bool TryLogInAndGetSession(out Session session)
        {
            session = null;
            bool ret = false;
            if (!_generalOptionsLoaded)
            {
                if (!_loadCredential.LoadCredential())
                {
                    session = null;
                    return false;
                }
            }
            try
            {
                ret = GetSession(out session);
            }
            catch (Exception ex)
            {
                // show exception message
                MessageBoxUtil.ShowException(ParentWndProvider.GetParentWindowHandle(), ex);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Reuses a cached cloud session when one is available. Otherwise it shows the login
        /// dialog, logs in to the host of the first LFS endpoint with a ticket built from the
        /// session key and ACS endpoint, and caches the SAML token for that host. Returns false
        /// when the dialog is cancelled.
        /// </summary>
        private bool TryInitCloudSession(Session session)
        {
            // Use previously cached ACS session.
            if (AuthenticationUtil.TryGetCachedCloudSession(session, out var cachedCloudLoginData))
            {
                return true;
            }

            AcsLoginData acsLoginData = ShowAcsLoginDialogInternal();
            if (acsLoginData == null)
            {
                session = null;
                return false;
            }

            // Log in to the Repository.
            ServiceEndpoint serviceEndpoint = acsLoginData.ServiceEndpoints.LfsEndpoints.FirstOrDefault();
            Obnevio.RepositoryAccess.CloudTicket cloudTicket = new Obnevio.RepositoryAccess.CloudTicket(acsLoginData.SessionKey, acsLoginData.ServiceEndpoints.AcsEndpoint);
            session.LogIn(serviceEndpoint.Uri.Host, cloudTicket);

            // Cache successfully issued ACS session.
            AuthenticationUtil.CacheCloudCredentials(acsLoginData.SamlToken, serviceEndpoint.Uri.Host);

            // Repository is overwritten with the endpoint's display name, so the next
            // IsRepositoryChanged call compares against that name.
            Repository = serviceEndpoint.DisplayName;

            return true;
        }

        /// <summary>
        /// On OK, records that cached login is in use along with the ACS host, so the next dialog
        /// is created with them; any other result returns null.
        /// </summary>
        private AcsLoginData ShowAcsLoginDialogInternal()
        {
            // Always prompt AcsLoginInWinFormDialog for ACS login.
            using (LFCACSWinformLoginDialog acsLoginWinFormDialog = new LFCACSWinformLoginDialog(
                AuthenticationUtil.UseACSCachedLogin, AuthenticationUtil.ACSHostCached))
            {
                DialogResult res = acsLoginWinFormDialog.ShowDialog(new Win32Window(ParentWndProvider.GetParentWindowHandle()));
                if (res == DialogResult.OK)
                {
                    AuthenticationUtil.UseACSCachedLogin = true;
                    AuthenticationUtil.ACSHostCached = acsLoginWinFormDialog.AcsLoginData.ServiceEndpoints.AcsEndpoint.Host;
                    return acsLoginWinFormDialog.AcsLoginData;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Chooses a login path from RepositoryType and then AuthType, and returns whether the
        /// session ended up logged in.
        /// </summary>
        private bool GetSession(out Session session)
        {
            if (RepositoryType == LFCRepositoryType.Cloud)
            {
                session = new Session();
                var ret = TryInitCloudSession(session);
                if (!ret)
                {
                    // A using block on an existing object simply disposes the cloud session whose
                    // login failed.
                    using (session) { }
                }
                return ret;
            }
            RepositoryRegistration repo = null;
            if (UseSSL)
            {
                // Port 0 means no port was given, so 443 is used with TLS and 80 without; a
                // nonzero port is used for both port arguments of the registration.
                int portNum = _serverName.Port == 0 ? 443 : _serverName.Port;
                repo = new RepositoryRegistration(_serverName.Name, Repository, portNum, portNum);
                repo.UseTls = true;
            }
            else
            {
                int portNum = _serverName.Port == 0 ? 80 : _serverName.Port;
                repo = new RepositoryRegistration(_serverName.Name, Repository, portNum, portNum);
            }
            session = new Session();
            session.ApplicationName = BuiltInConstant.ApplicationNameForTest;
            // perform actual login, return true to indicate log in successfl
            var isLoggedIn = false;
            if (AuthType == AuthenticationType.Windows)
            {
                // Windows authentication logs in with no explicit credentials.
                session.LogIn(repo);
                isLoggedIn = true;
            }
            else if (AuthType == AuthenticationType.LFDS)
            {
                string sts = LFDSAddress;
                string realm = LFDSRealm;
                // if LFDS address is not specified, setup a connection
                if (String.IsNullOrEmpty(LFDSAddress))
                {
                    // With no LFDS address configured, the server itself is queried for its LFDS
                    // address and realm.
                    Server s = new Server(Server);
                    s.IsConnectionSecure = UseSSL;
                    if (!s.IsComplete)
                        s.Refresh();
                    int address = s.LfdsAddress.IndexOf(":");
                    if (address > 0)
                    {
                        sts = "https://" + s.LfdsAddress.Substring(0, address) + "/LFDSSTS";
                        realm = s.LfdsRealm;
                    }
                }

                // try login with cached saml-token
                foreach (LFCLFDSLoginData data in AuthenticationUtil.GetLFDSCredentials(sts))
                {
                    // Each cached SAML token for this STS is tried in turn; a failing token is
                    // ignored, and the first one that logs in ends the loop.
                    try
                    {
                        Ticket ticket = new Ticket(data.SamlToken);
                        session.LogIn(repo, ticket);
                        isLoggedIn = true;
                        break;
                    }
                    catch
                    {
                    }
                }
                if (!isLoggedIn)
                {
                    // The interactive LFDS dialog is shown only if CheckLFDSVersion passes;
                    // otherwise isLoggedIn stays false.
                    if (AuthenticationUtil.CheckLFDSVersion(sts, ParentWndProvider.GetParentWindowHandle()))
                    {
                        LFCLFDSLoginData loginData = new LFCLFDSLoginData();
                        LFCLoginDialogWithLFDS loginDlg = new LFCLoginDialogWithLFDS(loginData, sts, realm);
                        loginDlg.Owner = ParentWndProvider.GetParentWindow();
                        // ShowDialog returns a nullable bool here, so cancelling or closing the
                        // dialog both abort the login.
                        if (loginDlg.ShowDialog() != true)
                        {
                            return false;
                        }

                        try
                        {
                            Ticket ticket = new Ticket(loginData.SamlToken);
                            session.LogIn(repo, ticket);
                            // cache saml-token
                            AuthenticationUtil.CacheLFDSCredentials(loginData.LFDSEndpoint, Repository, loginData.SamlToken);
                            isLoggedIn = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBoxUtil.ShowException(ParentWndProvider.GetParentWindowHandle(), ex);

                            // After a failed login with the fresh token, the error is shown and
                            // the LFDS context is cleared.
                            AuthenticationUtil.ClearLFDSContext();
                            return false;
                        }
                    }
                }
            }
            else
            {
                // Repository-account login needs a user name; with none, no login is tried and
                // false is returned.
                if (!String.IsNullOrEmpty(UserName))
                {
                    Login(session, UserName, Password, repo);
                    isLoggedIn = true;
                }
            }

            return isLoggedIn;
        }
        private void Login(Session session, string userName, SecureString password, RepositoryRegistration repo)
        {
            if (!String.IsNullOrEmpty(userName) && userName.Contains("\\"))
            {
                string[] words = userName.Split('\\');

                // Logon as specified user.

                WindowsImpersonationContext impersonatedUser = null;
                IntPtr tokenPtr = IntPtr.Zero;

                try
                {
                    // words[0] is the domain and words[1] the user; any further
                    // backslash-separated parts are ignored.
                    if (Impersonate(words[1], words[0], password, ref impersonatedUser, ref tokenPtr))
                        session.LogIn(repo);
                    else
                        throw new AccessDeniedException(9010);
                }
                finally
                {
                    // Cancel impersonation.
                    if (impersonatedUser != null)
                        impersonatedUser.Undo();

                    // The finally block runs even when LogIn or the access-denied throw fires, so
                    // impersonation is reverted and the token handle closed in every case.
                    Methods.CloseHandle(tokenPtr);
                }
            }
            else
            {
                string passwordString = StringUtils.GetStringFromSecureString(password);
                session.LogIn(userName, passwordString, repo);
            }
        }

        /// <summary>
        /// Calls LogonUser with the plain-text password; only on success is the returned token used
        /// to impersonate, and ctx is then set for the caller to undo.
        /// </summary>
        private bool Impersonate(string user, string domain, SecureString password, ref WindowsImpersonationContext ctx, ref IntPtr tokenPtr)
        {
            string passwordString = StringUtils.GetStringFromSecureString(password);
            bool ret = Methods.LogonUser(user, domain, passwordString, out tokenPtr);

            if (ret)
                ctx = WindowsIdentity.Impersonate(tokenPtr);

            return ret;
        }

        /// <summary>
        /// Links the template's fields to the models already in _allFields by a case-sensitive name
        /// comparison; a field with no match is left out.
        /// </summary>
        private LFTemplateModel ConstructTemplate(TemplateInfo templateInfo)
        {
            // get objects from field name list
            List<LFFieldModel> fieldObjList = new List<LFFieldModel>();
            foreach (FieldInfo field in templateInfo.Fields)
            {
                int idx = _allFields.FindIndex(r => string.Compare(r.Name, field.Name) == 0);
                if (idx != -1) // it should definitely exist
                    fieldObjList.Add(_allFields[idx]);
            }
            string localizedName = GetLocalizedName(templateInfo.Name, _allTemplateLocalizedNames);
            return new LFTemplateModel(localizedName, templateInfo.Name, fieldObjList, false);
        }

        private LFFieldModel ConstructField(FieldInfo fieldInfo)
        {
            // The field type is stored as its integer value and the default value as text.
            LFFieldModel field = new LFFieldModel(fieldInfo.Name, RAUtil.ValueToString(fieldInfo.DefaultValue), (int)fieldInfo.FieldType, fieldInfo.IsMultiValue, fieldInfo.IsRequired);
            field.LocalizedName = GetLocalizedName(fieldInfo.Name, _allFieldLocalizedNames);
            return field;
        }

        private LFVolumeModel ConstructVolume(VolumeInfo volumeInfo)
        {
            string localizedName = GetLocalizedName(volumeInfo.Name, _allVolumeLocalizedNames);
            return new LFVolumeModel(localizedName, volumeInfo.Name, false);
        }

        /// <summary>
        /// Returns the name for the current Language, or an empty string when either the primary
        /// name or that language has no entry. Example: with a pool {"Invoice": {L1: "X"}},
        /// Language L1 gives "X", while any other language, or a name other than "Invoice", gives
        /// "".
        /// </summary>
        private string GetLocalizedName(string primaryName, Dictionary<string, Dictionary<string, string>> localizedNamePool)
        {
            string result;
            if (localizedNamePool.TryGetValue(primaryName, out var localizedNamePerLanguage))
            {
                if (!localizedNamePerLanguage.TryGetValue(Language, out result))
                {
                    result = string.Empty;
                }
            }
            else
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Read from the registry on first use, then kept in the static field, so every instance
        /// uses that first value for the life of the process.
        /// </summary>
        private static string Language
        {
            get
            {
                if (_language == null)
                {
                    _language = LocalizationUtil.GetCurrentLanguageFromRegistryWithDefaultValue();
                }
                return _language;
            }
        }
        #endregion

        #region IBusinessProcessProvider Members

        /// <summary>
        /// This is the same flag the general-options load sets, so a successful business-process
        /// load also counts as authenticated.
        /// </summary>
        public bool RepositoryAuthenticated => GerneralOptionsLoaded;

        /// <summary>
        /// Loads business processes and their start parameters in one session. It returns true
        /// without contacting the server when a server or repository is set and both collections
        /// already hold entries. Otherwise both are emptied and rebuilt, and false is returned on a
        /// refused login or on any error, which is shown to the user.
        /// </summary>
        public bool LoadBusinessProcessInfo()
        {
            if (!string.IsNullOrEmpty(Server) || !string.IsNullOrEmpty(Repository))
            {
                if (AllBusinessProcesses != null && AllBusinessProcesses.Count > 0
                    && BusinessProcessParameterDict != null && BusinessProcessParameterDict.Count > 0)
                {
                    return true;
                }
            }

            if (AllBusinessProcesses == null)
            {
                AllBusinessProcesses = new List<WfWorkflowInformation>();
            }
            else
            {
                AllBusinessProcesses.Clear();
            }

            // It will not clean all parameter after try to reload BPs since user probably don't want to re-input all information when really wants a new server.
            // User can still reload current all BPs by clicking 'Load Processes' button.
            if (BusinessProcessParameterDict == null)
            {
                BusinessProcessParameterDict = new Dictionary<string, List<WfParameterMappingModel>>();
            }
            else
            {
                BusinessProcessParameterDict.Clear();
            }

            try
            {
                Session session;
                if (!TryLogInAndGetSession(out session))
                {
                    return false;
                }

                var favoriteBps = new List<WfWorkflowInformation>();
                var nonfavorites = new List<WfWorkflowInformation>();
                using (session)
                {
                    List<int> favWFIds = BusinessProcessUtils.GetFavoriteBusinessProcesses(session);
                    // Use BusinessProcessInfo.Enumerateall to get all BPs.
                    // Do not use BusinessProcessUtil.EnumerateBPs().
                    foreach (BusinessProcessInfo wf in BusinessProcess.EnumAll(session))
                    {
                        // Processes with bit 1 or bit 2 set in Flags are skipped; for example,
                        // Flags 4 is kept while 1, 2 and 3 are not.
                        if ((wf.Flags & 2) != 2 && (wf.Flags & 1) != 1)
                        {
                            WfWorkflowInformation wfInfo = new WfWorkflowInformation();
                            wfInfo.Id = wf.Id;

                            wfInfo.Name = wf.Name;
                            wfInfo.Flags = wf.Flags;
                            wfInfo.Version = wf.Version;

                            var startingInstructionsDocument = new Obnevio.Workflow.BusinessProcess.StartingInstructionsDocument();
                            // The starting-instructions XML supplies both the preview URL and the
                            // parameter list used below.
                            startingInstructionsDocument.LoadXml(wf.StartInstructions);
                            wfInfo.PreviewUrl = startingInstructionsDocument.BusinessProcessDiagramViewUrl;
                            wfInfo.ShowStar = true;
                            bool isFavorite = favWFIds.Contains(wf.Id);
                            if (isFavorite)
                            {
                                wfInfo.IsFavorite = true;
                                favoriteBps.Add(wfInfo);
                            }
                            else
                            {
                                wfInfo.IsFavorite = false;
                                nonfavorites.Add(wfInfo);
                            }

                            // load params
                            List<WfParameterMappingModel> inParams = new List<WfParameterMappingModel>();
                            

                            foreach (Obnevio.Workflow.BusinessProcess.Parameters.InstructionParameter p in startingInstructionsDocument.InstructionParameters)
                            {
                                WfParameterMappingModel inModel = new WfParameterMappingModel();
                                inModel.ParaName = p.Name;
                                inModel.DisplayName = string.Format(Obnevio.Connector.LocalResources.LFCDialogRes.lbWFParaName_Content, p.Name, p.Type.ToString());
                                inModel.IsMultiValue = p.MultiValued;
                           
                                // A default value seeds a one-item list for a multi-value
                                // parameter, or ParaValue otherwise; an empty default leaves both
                                // unset.
                                if (!string.IsNullOrEmpty(p.DefaultValue))
                                {
                                    if (p.MultiValued)
                                    {
                                        var value = new WfParameterValueModel
                                        {
                                            Value = p.DefaultValue,
                                        };

                                        inModel.ParaValueList = new ObservableCollection<WfParameterValueModel>(new List<WfParameterValueModel>
                                        {
                                            value,
                                        });
                                    }
                                    else
                                    {
                                        inModel.ParaValue = p.DefaultValue;
                                    }
                                }

                                inParams.Add(inModel);
                            }
                            // Keyed by process name, so two processes with the same name make Add
                            // throw; the catch below then reports the error and returns false.
                            BusinessProcessParameterDict.Add(wf.Name, inParams);
                            
                        }
                    }
                }

                // Favorites come first, then the rest, each group sorted by name ignoring case
                // under the current culture.
                if (favoriteBps.Count > 0)
                {
                    favoriteBps.Sort((p1, p2) => string.Compare(p1.Name, p2.Name, StringComparison.CurrentCultureIgnoreCase));
                    AllBusinessProcesses.AddRange(favoriteBps);
                }

                if (nonfavorites.Count > 0)
                {
                    nonfavorites.Sort((p1, p2) => string.Compare(p1.Name, p2.Name, StringComparison.CurrentCultureIgnoreCase));
                    AllBusinessProcesses.AddRange(nonfavorites);
                }

                // Also sets the shared loaded flag, so later logins skip the credential loader and
                // RepositoryAuthenticated reports true.
                _generalOptionsLoaded = true;
                return true;
            }
            catch (Exception ex)
            {
                MessageBoxUtil.ShowException(ParentWndProvider.GetParentWindowHandle(), ex);
                return false;
            }
        }

        /// <summary>
        /// Null until the first LoadBusinessProcessInfo, and set back to null by
        /// ClearSavedCredentials.
        /// </summary>
        public List<WfWorkflowInformation> AllBusinessProcesses { get; private set; }

        public Dictionary<string, List<WfParameterMappingModel>> BusinessProcessParameterDict { get; private set; }
        #endregion
    }
}
