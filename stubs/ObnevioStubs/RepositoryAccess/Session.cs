// Stand-in for the repository client's sessions, sign-in, errors, user attributes and business-process list, over RepositoryStore.
namespace Obnevio.RepositoryAccess
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Security.Principal;
    using System.Xml.Serialization;

    [Flags]
    public enum FeatureRights
    {
        LFAdmin = 1, RWAClientCompatibility = 2, PerformQuick = 4, CreateEntries = 8, LfAdvancedSearchFull = 16, VIEW_DOCUMENT_INFORMATION = 32
    }

    /// <summary>
    /// Codes: 9001 not found, 9003 no such repository, 9004 name in use, 9008 value does not fit
    /// the field, 9010 sign-in refused, 9011 not connected, 9015 no such template, 9016 no such
    /// field, 9020 search syntax, 9507 no right to start the business process.
    /// </summary>
    public class ObnevioRepositoryException : Exception
    {
        public ObnevioRepositoryException(int code)
            : base(string.Format("[{0}] {1}", code, Text(code)))
        {
            ErrorCode = code;
        }

        public int ErrorCode { get; }

        private static string Text(int code)
        {
            switch (code)
            {
                case 9001: return "The entry, path or object was not found.";
                case 9003: return "The repository was not found on the server.";
                case 9004: return "An entry with this name already exists.";
                case 9008: return "The value does not fit the field.";
                case 9010: return "Access denied. The user name or password is not valid.";
                case 9011: return "The session is not connected.";
                case 9015: return "The template was not found.";
                case 9016: return "The field was not found.";
                case 9020: return "The search syntax is not valid.";
                case 9507: return "You do not have the right to start this business process.";
                default: return "Repository error.";
            }
        }
    }

    public class AccessDeniedException : ObnevioRepositoryException
    {
        public AccessDeniedException(int code) : base(code) { }
    }

    public class NoConnectionException : ObnevioRepositoryException
    {
        public NoConnectionException() : base(9011) { }
    }

    public class RepositoryRegistration
    {
        public RepositoryRegistration(string server, string repository, int port, int sslPort)
        {
            ServerName = server;
            Name = repository;
        }

        public string ServerName { get; }
        public string Name { get; internal set; }
        public bool UseTls { get; set; }
    }

    public class Ticket
    {
        public Ticket(string samlToken)
        {
            Token = samlToken;
        }

        public string Token { get; }
    }

    public class CloudTicket
    {
        public CloudTicket(string sessionKey, Uri acsEndpoint)
        {
            SessionKey = sessionKey;
        }

        public string SessionKey { get; }
    }

    /// <summary>The repository server's settings: its directory-server address and realm come from the store.</summary>
    public class Server
    {
        public Server(string name) { }

        public bool IsConnectionSecure { get; set; }
        public bool IsComplete { get; private set; }
        public string LfdsAddress { get; private set; } = "";
        public string LfdsRealm { get; private set; } = "";

        public void Refresh()
        {
            StoreData data = RepositoryStore.Load();
            LfdsAddress = data.LfdsAddress ?? "";
            LfdsRealm = data.LfdsRealm ?? "";
            IsComplete = true;
        }
    }

    public class Session : IDisposable
    {
        private FeatureRights rights;
        private string sid;

        public string ApplicationName { get; set; }
        public string UserName { get; private set; }
        public RepositoryRegistration Repository { get; private set; }
        public SecurityIdentifier UserIdentity => new SecurityIdentifier(Check().sid);
        internal bool IsConnected => UserName != null;

        /// <summary>Reopens, as the same user, a connection the desktop-client stand-in hands out.</summary>
        public static Session CreateFromSerializedLFConnectionString(string connectionString)
        {
            var parts = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string user = (string)parts["User"];
            var session = new Session();
            session.Open(new RepositoryRegistration((string)parts["Server"], (string)parts["Repository"], 0, 0), false, u => StoreData.Same(u.Name, user));
            return session;
        }

        internal string ConnectionString => new DbConnectionStringBuilder { { "Server", Repository.ServerName }, { "Repository", Repository.Name }, { "User", UserName } }.ConnectionString;

        /// <summary>Windows sign-in: the store must hold a user named like the current Windows account.</summary>
        public void LogIn(RepositoryRegistration repository)
        {
            string domainUser = Environment.UserDomainName + "\\" + Environment.UserName;
            Open(repository, false, u => StoreData.Same(u.Name, Environment.UserName) || StoreData.Same(u.Name, domainUser));
        }

        public void LogIn(RepositoryRegistration repository, Ticket ticket)
        {
            Open(repository, false, u => !string.IsNullOrEmpty(u.Ticket) && u.Ticket == ticket.Token);
        }

        public void LogIn(string userName, string password, RepositoryRegistration repository)
        {
            Open(repository, false, u => StoreData.Same(u.Name, userName) && (u.Password ?? "") == (password ?? ""));
        }

        /// <summary>Cloud sign-in: the host must be the store's server, the session key a user's ticket.</summary>
        public void LogIn(string host, CloudTicket ticket)
        {
            Open(new RepositoryRegistration(host, null, 443, 443) { UseTls = true }, true, u => !string.IsNullOrEmpty(u.Ticket) && u.Ticket == ticket.SessionKey);
        }

        private void Open(RepositoryRegistration repository, bool byServer, Func<StoreUser, bool> match)
        {
            StoreData data = RepositoryStore.Load();
            if (!(byServer ? StoreData.Same(repository.ServerName, data.Server) : StoreData.Same(repository.Name, data.Name)))
                throw new ObnevioRepositoryException(9003);
            StoreUser user = data.Users.FirstOrDefault(match);
            if (user == null)
                throw new AccessDeniedException(9010);
            repository.Name = data.Name;
            Repository = repository;
            UserName = user.Name;
            rights = user.Rights;
            sid = data.SidOf(user);
        }

        internal Session Check()
        {
            if (!IsConnected)
                throw new NoConnectionException();
            return this;
        }

        internal StoreData Store()
        {
            Check();
            return RepositoryStore.Load();
        }

        public bool HasAllFeatureRights(FeatureRights required) => (Check().rights & required) == required;

        public ILfLocale GetSessionLocale() => new OfflineLocale();

        public void Close()
        {
            UserName = null;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class TrusteeAttributeCollection
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal TrusteeAttributeCollection(IEnumerable<StoreAttribute> attributes)
        {
            foreach (StoreAttribute a in attributes)
                values[a.Key] = a.Value;
        }

        /// <summary>null when the key is missing.</summary>
        public string this[string key] => values.TryGetValue(key, out string value) ? value : null;

        public bool TryGetValue(string key, out string value) => values.TryGetValue(key, out value);
    }

    public static class Trustee
    {
        /// <summary>The user's attributes whose keys start with the group, e.g. "[Settings]"; keys keep the group prefix.</summary>
        public static TrusteeAttributeCollection GetAttributes(SecurityIdentifier user, string group, Session session)
        {
            StoreData data = session.Store();
            StoreUser u = data.Users.Find(x => data.SidOf(x) == user.Value);
            if (u == null)
                throw new ObnevioRepositoryException(9001);
            return new TrusteeAttributeCollection(u.Attributes.Where(a => a.Key != null && a.Key.StartsWith(group ?? "", StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class RepositoryOptions
    {
        public RepositoryOptions(Session session)
        {
            session.Check();
        }

        /// <summary>The global counter behind %(GCount): each read raises it by one.</summary>
        public object CounterTokenValue => RepositoryStore.Update(d => ++d.Counter);
    }

    public static class LFSpecifications
    {
        public static int EntryNameMaximumLength => 255;
        public static int EntryFullPathMaximumLength => 2048;
    }

    /// <summary>A business process; Flags bit 1 is disabled, bit 2 retired. Users lists who may start it (empty: everyone).</summary>
    public class BusinessProcessInfo
    {
        [XmlAttribute] public int Id, Flags, Version;
        [XmlAttribute] public string Name, Users;
        /// <summary>The starting-instructions XML.</summary>
        public string StartInstructions;

        internal bool MayStart(string user) => string.IsNullOrWhiteSpace(Users)
            || Users.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Any(u => StoreData.Same(u.Trim(), user));
    }

    public class BusinessProcessInfoReader : List<BusinessProcessInfo>, IDisposable
    {
        internal BusinessProcessInfoReader(IEnumerable<BusinessProcessInfo> items) : base(items) { }

        public void Dispose() { }
    }

    public static class BusinessProcess
    {
        /// <summary>The processes the session's user may start.</summary>
        public static IEnumerable<BusinessProcessInfo> EnumAll(Session session)
        {
            return session.Store().BusinessProcesses.Where(p => p.MayStart(session.UserName)).ToList();
        }

        public static BusinessProcessInfoReader EnumByName(string name, Session session)
        {
            return new BusinessProcessInfoReader(EnumAll(session).Where(p => StoreData.Same(p.Name, name)));
        }

        /// <summary>Records a start of the process on each entry with the parameter values; 9507 when the user may not start it, 9001 for a missing entry.</summary>
        public static void Start(int processId, IEnumerable<int> entryIds, IDictionary<string, List<string>> parameters, Session session)
        {
            RepositoryStore.Update(d =>
            {
                BusinessProcessInfo process = d.BusinessProcesses.Find(p => p.Id == processId);
                if (process == null || !process.MayStart(session.Check().UserName))
                    throw new ObnevioRepositoryException(9507);
                foreach (int id in entryIds)
                {
                    if (d.Entry(id) == null)
                        throw new ObnevioRepositoryException(9001);
                    d.ProcessStarts.Add(new StoreProcessStart
                    {
                        Process = processId, Entry = id, User = session.UserName, Time = DateTime.Now,
                        Parameters = parameters.SelectMany(p => p.Value.Select(v => new StoreAttribute { Key = p.Key, Value = v })).ToList()
                    });
                }
                return d.ProcessStarts.Count;
            });
        }
    }
}
