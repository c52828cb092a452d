using System;
using System.Collections.Generic;
using System.Linq;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.LocalResources;
using Obnevio.RepositoryAccess;
using Obnevio.SecurityTokenService;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// The sign-ins kept while the program runs, for the wizard and the works alike: the cloud
    /// session (its SAML token and repository host) and the directory server's SAML tokens.
    /// </summary>
    internal static class AuthenticationUtil
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Utils.AuthenticationUtil");
        private static readonly object _sync = new object();
        private static readonly List<LFCLFDSLoginData> _lfdsCredentials = new List<LFCLFDSLoginData>();
        private static CloudLoginData _cloud;

        /// <summary>
        /// The cloud sign-in dialog opens with the account of ACSHostCached.
        /// </summary>
        public static bool UseACSCachedLogin { get; set; }

        public static string ACSHostCached { get; set; }

        public static void CacheCloudCredentials(string samlToken, string host)
        {
            lock (_sync)
                _cloud = new CloudLoginData { SamlToken = samlToken, Host = host };
        }

        /// <summary>
        /// Signs the session in with the cached cloud sign-in; false when there is none or the
        /// repository refuses it (it is then dropped).
        /// </summary>
        public static bool TryGetCachedCloudSession(Session session, out CloudLoginData cachedCloudLoginData)
        {
            lock (_sync)
                cachedCloudLoginData = _cloud;
            if (cachedCloudLoginData == null)
                return false;
            try
            {
                Uri acs = string.IsNullOrEmpty(ACSHostCached) ? null : new Uri("https://" + ACSHostCached + "/");
                session.LogIn(cachedCloudLoginData.Host, new CloudTicket(cachedCloudLoginData.SamlToken, acs));
                return true;
            }
            catch (ObnevioRepositoryException e)
            {
                log.Error("cached cloud sign-in refused", e);
                lock (_sync)
                    _cloud = null;
                cachedCloudLoginData = null;
                return false;
            }
        }

        /// <summary>
        /// The tokens kept for the directory server's token service, the latest first.
        /// </summary>
        public static IEnumerable<LFCLFDSLoginData> GetLFDSCredentials(string sts)
        {
            lock (_sync)
                return _lfdsCredentials.Where(c => string.Equals(c.LFDSEndpoint, sts, StringComparison.OrdinalIgnoreCase)).Reverse().ToList();
        }

        public static void CacheLFDSCredentials(string lfdsEndpoint, string repository, string samlToken)
        {
            lock (_sync)
            {
                _lfdsCredentials.RemoveAll(c => string.Equals(c.LFDSEndpoint, lfdsEndpoint, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(c.Repository, repository, StringComparison.OrdinalIgnoreCase));
                _lfdsCredentials.Add(new LFCLFDSLoginData { LFDSEndpoint = lfdsEndpoint, Repository = repository, SamlToken = samlToken });
            }
        }

        /// <summary>
        /// Forgets the directory server's tokens, as after a refused one.
        /// </summary>
        public static void ClearLFDSContext()
        {
            lock (_sync)
                _lfdsCredentials.Clear();
        }

        /// <summary>
        /// Whether the directory server at sts answers, so that its sign-in can be asked for;
        /// otherwise the user is told over owner.
        /// </summary>
        public static bool CheckLFDSVersion(string sts, IntPtr owner)
        {
            if (SignInService.IsDirectoryServer(sts))
                return true;
            log.ErrorFormat("no directory server at {0}", sts);
            MessageBoxUtil.ShowInformation(owner, LFCDialogRes.Error_Cannot_Connect_To_LFDS);
            return false;
        }

        /// <summary>
        /// A cloud sign-in: the SAML token and the host of the repository signed in to.
        /// </summary>
        internal class CloudLoginData
        {
            public string SamlToken { get; set; }

            public string Host { get; set; }
        }
    }
}
