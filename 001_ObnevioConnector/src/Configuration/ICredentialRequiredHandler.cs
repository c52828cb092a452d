using Obnevio.RepositoryAccess;
using System.Security;

namespace Obnevio.Connector.Configuration
{
    /// <summary>
    /// The connection settings of a repository step and its sign-in, for the background works
    /// that search with them. GetAutoLoginSession signs in without asking and throws
    /// ObnevioRepositoryException 9010 when credentials are needed; TryGetSession asks for them.
    /// </summary>
    public interface ICredentialRequiredHandler
    {
        bool IsSSL { get; }
        string LFServer { get; }
        SecureString Password { get; }
        int Port { get; }
        string Repository { get; }
        string UserName { get; }
        bool IsCloud { get; }
        bool LFDSAuth { get; }
        bool WindowsAuth { get; }
        bool TryGetSession(out Session session, out string samlToken, out string cloudServerHost);
        Session GetAutoLoginSession();
    }
}
