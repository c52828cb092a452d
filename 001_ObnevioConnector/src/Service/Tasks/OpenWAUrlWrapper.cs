using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// An "open web access" step run in the background: its query, portal and repository, and the
    /// sign-in to the portal's connector service, shared with the web-access works. Windows
    /// authentication signs in without asking; otherwise the user is asked for a name and password.
    /// </summary>
    internal class OpenWAUrlWrapper
    {
        private const int DefaultTimeout = 300000;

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
        /// Throws CALDADORServiceException 20079 when the credentials are not known yet, so the
        /// caller asks for them.
        /// </summary>
        public WebAccessClientLib GetAutoLoginSession(FlowContext context)
        {
            return BusinessProcessWorkWithWA.AutoSignIn(WAUrl, Repository, _openWAUrl.WindowsAuth, Timeout);
        }

        /// <summary>
        /// Asks for a user name and password over the flow's window and signs in with them; false
        /// when the user cancels.
        /// </summary>
        public bool TryGetSession(FlowContext context, out WebAccessClientLib session)
        {
            return BusinessProcessWorkWithWA.TrySignIn(context, WAUrl, Repository, _openWAUrl.WindowsAuth, Timeout, out session);
        }
    }
}
