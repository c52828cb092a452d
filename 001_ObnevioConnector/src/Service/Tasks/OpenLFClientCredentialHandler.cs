/*
 * Presents an OpenLFClient configuration as an ICredentialRequiredHandler. Each property reads the
 * configuration on every access, so nothing is cached and later changes show at once. Both session
 * requests forward to OpenLFClient with the FlowContext given at construction, so callers of the
 * interface get sessions, SAML tokens and cloud hosts without holding the context.
 */
using Obnevio.Connector.Configuration;
using Obnevio.RepositoryAccess;
using System.Security;

namespace Obnevio.Connector.Service.Tasks
{
    class OpenLFClientCredentialHandler : ICredentialRequiredHandler
    {
        private OpenLFClient _openClient;
        private FlowContext _context;

        public OpenLFClientCredentialHandler(OpenLFClient openClient, FlowContext context)
        {
            _openClient = openClient;
            _context = context;
        }

        public bool IsSSL => _openClient.IsSSL;

        public string LFServer => _openClient.LFServer;

        public SecureString Password => _openClient.Password;

        public int Port => _openClient.Port;

        public string Repository => _openClient.Repository;

        public string UserName => _openClient.UserName;

        public bool IsCloud => _openClient.IsCloud;

        public bool LFDSAuth => _openClient.LFDSAuth;

        public bool WindowsAuth => _openClient.WindowsAuth;


        public bool TryGetSession(out Session session, out string samlToken, out string cloudServerHost)
        {
            return _openClient.TryGetSession(_context, out session, out samlToken, out cloudServerHost);
        }

        public Session GetAutoLoginSession()
        {
            return _openClient.GetAutoLoginSession(_context);
        }
    }
}
