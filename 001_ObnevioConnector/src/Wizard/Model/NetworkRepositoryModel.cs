using System;
using System.Security;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// The repository a step connects to, as entered on the repository page and saved in the step
    /// (server, port, repository, SSL and the way of signing in). Sign-in and the lists of
    /// templates, fields, volumes and business processes are those of TemporaryRepositoryModel;
    /// a user and password sign-in asks for the credentials.
    /// </summary>
    internal class NetworkRepositoryModel : TemporaryRepositoryModel, IInitializeFromStep
    {
        private readonly CredentialPrompt _prompt;

        public NetworkRepositoryModel(bool allowWindowsAuth, bool allowLFDS, bool allowCloud)
            : this(new CredentialPrompt(), allowWindowsAuth, allowLFDS, allowCloud)
        {
        }

        private NetworkRepositoryModel(CredentialPrompt prompt, bool allowWindowsAuth, bool allowLFDS, bool allowCloud)
            : base(prompt)
        {
            _prompt = prompt;
            _prompt.Model = this;
            AllowWindowsAuth = allowWindowsAuth;
            AllowLFDS = allowLFDS;
            AllowCloud = allowCloud;
        }

        public bool AllowWindowsAuth { get; }

        public bool AllowLFDS { get; }

        public bool AllowCloud { get; }

        /// <summary>
        /// The server as saved in a step: name and port apart.
        /// </summary>
        public LfServerName ServerName
        {
            get
            {
                LfServerName name = new LfServerName();
                name.GetServerAndPort(Server);
                return name;
            }
            set { Server = value.Port == 0 ? value.Name : value.Name + ":" + value.Port; }
        }

        public bool WindowsUser
        {
            get { return AuthType == AuthenticationType.Windows; }
            set { SetAuthType(AuthenticationType.Windows, value); }
        }

        public bool LFDSUser
        {
            get { return AuthType == AuthenticationType.LFDS; }
            set { SetAuthType(AuthenticationType.LFDS, value); }
        }

        public LFCStepDef[] AssociatedSteps { get; set; }

        /// <summary>
        /// Reads the connection from the first step; a port other than 0 joins the server name.
        /// </summary>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            string server = null;
            string port = null;
            AuthType = AuthenticationType.Prompt;
            foreach (LFCAttributeDef attr in steps[0].Attributes)
            {
                if (attr.Name == BuiltInConstant.LFRepositoryType)
                    RepositoryType = Convert.ToBoolean(attr.Value) ? LFCRepositoryType.Cloud : LFCRepositoryType.OnPremise;
                else if (attr.Name == BuiltInConstant.LFServer)
                    server = attr.Value;
                else if (attr.Name == BuiltInConstant.LFPort)
                    port = attr.Value;
                else if (attr.Name == BuiltInConstant.LFRepository)
                    Repository = attr.Value;
                else if (attr.Name == BuiltInConstant.UseSSL)
                    UseSSL = Convert.ToBoolean(attr.Value);
                else if (attr.Name == BuiltInConstant.WindowsAuth && Convert.ToBoolean(attr.Value))
                    AuthType = AuthenticationType.Windows;
                else if (attr.Name == BuiltInConstant.LFDSAuth && Convert.ToBoolean(attr.Value))
                    AuthType = AuthenticationType.LFDS;
                else if (attr.Name == BuiltInConstant.LFDSAddress)
                    LFDSAddress = attr.Value;
                else if (attr.Name == BuiltInConstant.LFDSRealm)
                    LFDSRealm = attr.Value;
            }
            Server = string.IsNullOrEmpty(port) || port == "0" ? server : server + ":" + port;
            return true;
        }

        private void SetAuthType(AuthenticationType type, bool on)
        {
            if (on)
                AuthType = type;
            else if (AuthType == type)
                AuthType = AuthenticationType.Prompt;
        }

        /// <summary>
        /// Windows and LFDS sign-in need nothing more here; a user and password sign-in asks for
        /// them until they are given.
        /// </summary>
        private class CredentialPrompt : ILoadCredential
        {
            public NetworkRepositoryModel Model { get; set; }

            public bool LoadCredential()
            {
                if (Model.AuthType != AuthenticationType.Prompt)
                    return true;
                string user = Model.UserName;
                SecureString password = Model.Password;
                if (!LoginPrompt.Ask(Model.ParentWndProvider.GetParentWindow(), Model.Repository, ref user, ref password))
                    return false;
                Model.UserName = user;
                Model.Password = password;
                return true;
            }
        }
    }
}
