// Stand-in for the maker's sign-in services, which can't be had: the cloud account service and the
// directory server's token service. Both check a user's name and password in the repository store and
// hand out the user's Ticket, the token the repository stand-in accepts for cloud and SAML sign-in.
using System;
using System.Linq;
using Obnevio.LoginWinFormsUserControl;
using Obnevio.RepositoryAccess;

namespace Obnevio.SecurityTokenService
{
    public static class SignInService
    {
        /// <summary>
        /// Cloud sign-in: the account service is at the store's server, the one repository endpoint
        /// is the store's server with the store's name. null when the name or password is wrong.
        /// </summary>
        public static AcsLoginData SignInToAccount(string userName, string password)
        {
            StoreData data = RepositoryStore.Load();
            string ticket = Ticket(data, userName, password);
            if (ticket == null)
                return null;
            return new AcsLoginData
            {
                SessionKey = ticket,
                SamlToken = ticket,
                ServiceEndpoints = new AcsServiceEndpoints
                {
                    AcsEndpoint = new Uri("https://" + data.Server + "/"),
                    LfsEndpoints = new[] { new ServiceEndpoint { Uri = new Uri("https://" + data.Server + "/"), DisplayName = data.Name } }
                }
            };
        }

        /// <summary>Whether sts names the store's directory server (its LfdsAddress, "host:port").</summary>
        public static bool IsDirectoryServer(string sts)
        {
            string address = RepositoryStore.Load().LfdsAddress;
            if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(sts))
                return false;
            string host = Uri.TryCreate(sts, UriKind.Absolute, out Uri uri) ? uri.Host : sts.Split(':', '/')[0];
            return StoreData.Same(host, address.Split(':')[0]);
        }

        /// <summary>The directory server's token for the realm; null when refused (unknown server or realm, wrong name or password).</summary>
        public static string RequestToken(string sts, string realm, string userName, string password)
        {
            StoreData data = RepositoryStore.Load();
            if (!IsDirectoryServer(sts) || !(string.IsNullOrEmpty(realm) || StoreData.Same(realm, data.LfdsRealm)))
                return null;
            return Ticket(data, userName, password);
        }

        private static string Ticket(StoreData data, string userName, string password)
        {
            StoreUser user = data.Users.FirstOrDefault(u => StoreData.Same(u.Name, userName) && (u.Password ?? "") == (password ?? ""));
            return user == null || string.IsNullOrEmpty(user.Ticket) ? null : user.Ticket;
        }
    }
}
