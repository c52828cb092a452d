/*
 * Describes a repository reached through a web-access server: server, repository name, SSL, and
 * user or Windows sign-in. It builds the client, service, search and scanning addresses from
 * these. LoadGerneralOptions and LoadBusinessProcessInfo sign in through the connector service
 * with LogIn and fill lists that callers receive directly. A missing password makes LogIn ask the
 * Owner for credentials, and load errors are shown over the window ParentWndProvider gives, so
 * both must be set before loading. InitializeFromStep restores the server, repository and sign-in
 * mode from a saved step's attributes. IsRepositoryChanged tracks the last server and repository
 * it saw and raises RepositoryChanged when either differs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text.RegularExpressions;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;
using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// A repository reached through the web-access server: its address, repository and sign-in.
    /// Templates, fields, volumes and business processes come from the server's connector service.
    /// </summary>
    internal class WARepositoryModel : LFCNotifyPropertyChangedBase, IRepositoryProvider, IBusinessProcessProvider, IInitializeFromStep
    {
        /// <summary>
        /// This path is appended to the server when no explicit address was given.
        /// </summary>
        private const string ClientFolder = "/webaccess";

        /// <summary>
        /// Only read by IsWAApiSupported.
        /// </summary>
        private readonly WARepositoryFlags _flags;
        /// <summary>
        /// An explicit client address; when null or empty, ClientUrl builds one from Server and
        /// UseSSL.
        /// </summary>
        private readonly string _url;
        /// <summary>
        /// These three lists are refilled in place by LoadGerneralOptions and emptied by
        /// ClearSavedCredentials, so collections handed out earlier see those changes.
        /// </summary>
        private readonly List<LFTemplateModel> _allTemplates = new List<LFTemplateModel>();
        private readonly List<LFFieldModel> _allFields = new List<LFFieldModel>();
        private readonly List<LFVolumeModel> _allVolumes = new List<LFVolumeModel>();
        /// <summary>
        /// Set only after a full successful load, or by LoadBusinessProcessInfo; it backs both
        /// GerneralOptionsLoaded and RepositoryAuthenticated.
        /// </summary>
        private bool _generalOptionsLoaded;
        /// <summary>
        /// The server and repository seen at the last IsRepositoryChanged call that reported a
        /// change.
        /// </summary>
        private string _lastServer;
        private string _lastRepository;

        public WARepositoryModel(WARepositoryFlags flags, ILoadCredential owner, string url)
        {
            _flags = flags;
            Owner = owner;
            _url = url;
            // User-and-password sign-in is the default until a step or the page picks Windows
            // sign-in.
            AuthType = AuthenticationType.UserAuthentication;
        }

        public event EventHandler<EventArgs> RepositoryChanged;

        public string Server { get; set; }

        public string Repository { get; set; }

        public string UserName { get; set; }

        public SecureString Password { get; set; }

        public bool UseSSL { get; set; }

        public AuthenticationType AuthType { get; set; }

        /// <summary>
        /// A bool view of AuthType for binding and for the saved WindowsAuth attribute; false maps
        /// back to user sign-in.
        /// </summary>
        public bool UseWindowsAuthentication
        {
            get { return AuthType == AuthenticationType.WindowsAuthentication; }
            set { AuthType = value ? AuthenticationType.WindowsAuthentication : AuthenticationType.UserAuthentication; }
        }

        public bool UseNewSearchSyntax { get; set; }

        /// <summary>
        /// True when the steps go through the connector service rather than the web pages only.
        /// </summary>
        public bool IsWAApiSupported
        {
            // True when either of the two flags is set.
            get { return (_flags & (WARepositoryFlags.CheckWebAccessAPI | WARepositoryFlags.AllowWebAccessAPIOnly)) != 0; }
        }

        /// <summary>
        /// Asks for the user and password when they are needed.
        /// </summary>
        public ILoadCredential Owner { get; set; }

        public IParentWindowProvider ParentWndProvider { get; set; }

        public LFCStepDef[] AssociatedSteps { get; set; }

        public bool SupportConnection => true;

        public bool GerneralOptionsLoaded => _generalOptionsLoaded;

        /// <summary>
        /// Signing in is judged by whether the options loaded.
        /// </summary>
        public bool RepositoryAuthenticated => _generalOptionsLoaded;

        public List<WfWorkflowInformation> AllBusinessProcesses { get; private set; }

        public Dictionary<string, List<WfParameterMappingModel>> BusinessProcessParameterDict { get; private set; }

        /// <summary>
        /// The web client's address: the one given, else http(s)://Server/webaccess.
        /// </summary>
        private string ClientUrl
        {
            get
            {
                string url = !string.IsNullOrEmpty(_url) ? _url : (UseSSL ? "https://" : "http://") + Server + ClientFolder;
                int pos = url.IndexOf("/app_services/", StringComparison.OrdinalIgnoreCase);
                return (pos >= 0 ? url.Substring(0, pos) : url).TrimEnd('/');
            }
        }

        public string GetWAConnectorIntegrationService()
        {
            // The connector service address derived from the client address; LogIn connects to it.
            return WAUrlUtil.GetServiceUrl(ClientUrl);
        }

        /// <summary>
        /// The scanning page of the repository; {0} takes the custom part the step builds.
        /// </summary>
        public string GetWAScanningUrl()
        {
            // The repository is escaped, so "My Repo" becomes "My%20Repo", and null becomes an
            // empty value.
            string url = string.Format("{0}/scan.aspx?repo={1}", ClientUrl, Uri.EscapeDataString(Repository ?? ""));
            // Braces already in the address are doubled, so a later string.Format fills only the
            // appended {0}.
            return url.Replace("{", "{{").Replace("}", "}}") + "{0}";
        }

        /// <summary>
        /// The search page of the repository; {0} takes the escaped query.
        /// </summary>
        public string GetWASearchUrl()
        {
            // The same brace doubling as the scanning address, so only the appended {0} is filled
            // with the query.
            return WAUrlUtil.GetSearchMultipleResults(ClientUrl, Repository, "").Replace("{", "{{").Replace("}", "}}") + "{0}";
        }

        /// <summary>
        /// Asks for the user and password over the owner window; false when the user cancels.
        /// </summary>
        public bool AskForCredential(System.Windows.Window owner)
        {
            // The prompt edits copies, so cancelling leaves the stored user and password as they
            // were.
            string user = UserName;
            SecureString password = Password;
            if (!LoginPrompt.Ask(owner, Repository, ref user, ref password))
                return false;
            UserName = user;
            Password = password;
            return true;
        }

        public bool IsRepositoryChanged()
        {
            // Both the server and the repository must match the last-seen values for it to report
            // no change.
            if (StringUtils.StringEqual(Server, _lastServer, true) && StringUtils.StringEqual(Repository, _lastRepository, true))
                return false;
            // The new values are recorded before the event is raised, so a repeated call with no
            // edits in between reports no change.
            _lastServer = Server;
            _lastRepository = Repository;
            RepositoryChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public void ClearSavedCredentials()
        {
            // Clearing the password makes the next LogIn ask for credentials again unless Windows
            // sign-in is used.
            UserName = null;
            Password = null;
            _generalOptionsLoaded = false;
            _allTemplates.Clear();
            _allFields.Clear();
            _allVolumes.Clear();
            AllBusinessProcesses = null;
        }

        /// <summary>
        /// Signs in and reads the fields, templates and volumes; a failure is shown and leaves the
        /// lists empty.
        /// </summary>
        public void LoadGerneralOptions()
        {
            // Lists and the flag are reset first, so a failed or cancelled load leaves them empty
            // and unloaded.
            _allTemplates.Clear();
            _allFields.Clear();
            _allVolumes.Clear();
            _generalOptionsLoaded = false;
            try
            {
                using (WebAccessClientLib client = LogIn())
                {
                    // A null client means the user cancelled the prompt: the method returns
                    // quietly, with no message and the options still unloaded.
                    if (client == null)
                        return;
                    foreach (FieldDefinition field in client.GetAllFieldDefinitions())
                        _allFields.Add(new LFFieldModel(field.name, field.defaultValue, field.type, field.multiValue, field.required));
                    foreach (WATemplateInfo template in client.GetAllTemplates())
                    {
                        TemplateDefinition definition = client.GetTemplateDefinition(template.id);
                        // A template's fields are matched by name against the fields already read;
                        // names with no match are dropped, and a null field array counts as empty.
                        List<LFFieldModel> fields = (definition.fields ?? new FieldDefinition[0])
                            .Select(f => _allFields.Find(a => a.Name == f.name)).Where(f => f != null).ToList();
                        _allTemplates.Add(new LFTemplateModel(string.Empty, template.name, fields));
                    }
                    foreach (WAVolumeInfo volume in client.GetVolumes())
                        _allVolumes.Add(new LFVolumeModel(string.Empty, volume.name));
                    // Set only after fields, templates and volumes are all read, so a failure part
                    // way leaves it false.
                    _generalOptionsLoaded = true;
                }
            }
            catch (Exception ex)
            {
                // The error is shown, not rethrown, so callers see only the flag staying false.
                MessageBoxUtil.ShowException(ParentWndProvider.GetParentWindowHandle(), ex);
            }
        }

        public ICollection<LFTemplateModel> GetAllTemplate()
        {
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

        /// <summary>
        /// The business processes the server lists; the web service gives no parameters.
        /// </summary>
        public bool LoadBusinessProcessInfo()
        {
            // New collections are created on every call, replacing any earlier ones even when the
            // load fails.
            AllBusinessProcesses = new List<WfWorkflowInformation>();
            BusinessProcessParameterDict = new Dictionary<string, List<WfParameterMappingModel>>();
            try
            {
                using (WebAccessClientLib client = LogIn())
                {
                    if (client == null)
                        return false;
                    // Processes are listed by name, compared case-insensitively in the current
                    // culture.
                    foreach (BPInfo bp in client.GetAllBusinessProcessInfo().OrderBy(b => b.name, StringComparer.CurrentCultureIgnoreCase))
                    {
                        AllBusinessProcesses.Add(new WfWorkflowInformation { Id = bp.id, Name = bp.name });
                        // Entries are keyed by name and left empty; two processes with the same
                        // name share one entry.
                        BusinessProcessParameterDict[bp.name] = new List<WfParameterMappingModel>();
                    }
                }
                // A successful listing also sets the flag that GerneralOptionsLoaded and
                // RepositoryAuthenticated report.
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
        /// Reads the repository and Windows sign-in of the first step; the address comes from the
        /// Url (scanning) or WebAccessUrl (connector service) attribute.
        /// </summary>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Only the first step is read, so the array must hold at least one step.
            foreach (LFCAttributeDef attr in steps[0].Attributes)
            {
                if (attr.Name == BuiltInConstant.LFRepository)
                    Repository = attr.Value;
                else if (attr.Name == BuiltInConstant.WindowsAuth)
                    UseWindowsAuthentication = Convert.ToBoolean(attr.Value);
                else if (attr.Name == BuiltInConstant.WebAccessUrl || attr.Name == BuiltInConstant.Url)
                    SetAddress(attr.Value);
            }
            return true;
        }

        private void SetAddress(string url)
        {
            // The {0} placeholder is removed before parsing; an address that is still not absolute
            // is ignored.
            if (!Uri.TryCreate(url.Replace("{0}", ""), UriKind.Absolute, out Uri uri))
                return;
            UseSSL = uri.Scheme == Uri.UriSchemeHttps;
            Server = uri.IsDefaultPort ? uri.Host : uri.Host + ":" + uri.Port;
            // The repo query value fills Repository only when no repository is set yet, so an
            // LFRepository attribute read earlier takes precedence.
            if (string.IsNullOrEmpty(Repository))
            {
                // "?a=1&repo=My%20Repo" yields "My Repo" after unescaping.
                Match repo = Regex.Match(uri.Query, "[?&]repo=([^&]*)");
                if (repo.Success)
                    Repository = Uri.UnescapeDataString(repo.Groups[1].Value);
            }
        }

        /// <summary>
        /// A client signed in as the Windows user or with the credentials asked for; null when the
        /// user cancels.
        /// </summary>
        private WebAccessClientLib LogIn()
        {
            // No prompt is shown for Windows sign-in or when a password is already held; a false
            // answer from the owner's prompt means cancel.
            if (!UseWindowsAuthentication && Password == null && !Owner.LoadCredential())
                return null;
            WebAccessClientLib client = new WebAccessClientLib(GetWAConnectorIntegrationService(), Repository);
            try
            {
                if (UseWindowsAuthentication)
                    client.Login(null, null);
                else
                    client.Login(UserName, StringUtils.GetStringFromSecureString(Password));
            }
            catch
            {
                // The client is disposed before the failure is rethrown, so callers get no open
                // client and show the error themselves.
                client.Dispose();
                throw;
            }
            return client;
        }
    }
}
