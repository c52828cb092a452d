using Obnevio.Connector.Native;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.WebAccess.ClientLib.WebAccess;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// An "open web access" step run in the background: its query, portal and repository, and the
    /// sign-in to the portal's connector service. Windows authentication signs in without asking;
    /// otherwise the user is asked for a name and password.
    /// </summary>
    internal class OpenWAUrlWrapper
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenWAUrlWrapper");

        private const int DefaultTimeout = 300000;
        private const string ServicePath = "app_services/ConnectorIntegrationService.asmx";
        private const int CREDUI_FLAGS_DO_NOT_PERSIST = 0x2;
        private const int CREDUI_FLAGS_ALWAYS_SHOW_UI = 0x80;
        private const int CREDUI_FLAGS_GENERIC_CREDENTIALS = 0x40000;

        private readonly OpenWAUrl _openWAUrl;

        public OpenWAUrlWrapper(OpenWAUrl openWAUrl)
        {
            _openWAUrl = openWAUrl;
        }

        public string Query => _openWAUrl.Query;

        /// <summary>
        /// Milliseconds; a step without a timeout waits as long as a repository search does.
        /// </summary>
        public int Timeout => _openWAUrl.Timeout > 0 ? _openWAUrl.Timeout.Value : DefaultTimeout;

        public string WAUrl => _openWAUrl.WAUrl;

        public string Repository => _openWAUrl.Repository;

        /// <summary>
        /// Throws CALDADORServiceException 20079 when the step does not sign in with the Windows
        /// account, so the caller asks for credentials.
        /// </summary>
        public WebAccessClientLib GetAutoLoginSession(FlowContext context)
        {
            if (!_openWAUrl.WindowsAuth)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WebAccessBadCredential);
            return SignIn(null, null);
        }

        /// <summary>
        /// Asks for a user name and password over the flow's window and signs in with them; false
        /// when the user cancels or the sign-in fails.
        /// </summary>
        public bool TryGetSession(FlowContext context, out WebAccessClientLib session)
        {
            session = null;
            var user = new StringBuilder(256);
            var password = new StringBuilder(256);
            var info = new Methods.CREDUI_INFO
            {
                hwndParent = new IntPtr(context.SourceWindow),
                pszCaptionText = string.Format(Resources.STR_WA_SIGNIN, Repository),
                pszMessageText = WAUrl
            };
            info.cbSize = Marshal.SizeOf(info);
            bool save = false;
            int result = Methods.CredUIPromptForCredentials(ref info, WAUrl, IntPtr.Zero, 0, user, user.Capacity, password, password.Capacity, ref save,
                CREDUI_FLAGS_GENERIC_CREDENTIALS | CREDUI_FLAGS_ALWAYS_SHOW_UI | CREDUI_FLAGS_DO_NOT_PERSIST);
            if (result != 0)
                return false;
            try
            {
                session = SignIn(user.ToString(), password.ToString());
                return true;
            }
            catch (Exception ex)
            {
                log.Error("fail to sign in to web access", ex);
                return false;
            }
            finally
            {
                password.Clear();
            }
        }

        private WebAccessClientLib SignIn(string userName, string password)
        {
            var session = new WebAccessClientLib(new Uri(new Uri(WAUrl.TrimEnd('/') + "/"), ServicePath).ToString(), Repository, Timeout);
            try
            {
                session.Login(userName, password);
                return session;
            }
            catch
            {
                session.Dispose();
                throw;
            }
        }
    }
}
