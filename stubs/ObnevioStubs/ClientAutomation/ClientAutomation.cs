// Stand-in for the desktop client automation library: no client means FileNotFoundException; the stand-in client serves search, open and scan over RepositoryStore.
namespace Obnevio.ClientAutomation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Obnevio.RepositoryAccess;

    /// <summary>The aliases are the other spellings callers use.</summary>
    public enum AuthenticationMode
    {
        WindowsAuthentication = 0, LFServerSAMLAuthentication = 1, LFCloudSAMLAuthentication = 2,
        Windows = WindowsAuthentication, UserCredentials = WindowsAuthentication, SAML = LFServerSAMLAuthentication, Cloud = LFCloudSAMLAuthentication
    }

    public enum LeftPane { OPEN = 0, CLOSED = 1, SEARCH_PANE = OPEN, ShowAndActivate = OPEN, NONE = CLOSED, HideAndDeactivate = CLOSED }

    public enum ClientWindowType { Main = 0, DocumentViewer = 1, DocViewer = DocumentViewer }

    public enum WindowPosition { MAXIMIZED }

    public enum ScanMode { Default = 0, Basic = 1, Standard = 2 }

    /// <summary>Connection and sign-in: a non-empty UserName signs in with that name and Password.</summary>
    public class SignInOptions
    {
        public string ServerName, RepositoryName, SAML, UserName, Password;
        public AuthenticationMode AuthenticationMode;
    }

    public class LaunchOptions : SignInOptions
    {
        public bool HiddenWindow, ShowSplashScreen;
        public WindowPosition Position;
        public int InitialFolderId;
    }

    public class ScanOptions : SignInOptions
    {
        public bool IsSecureConnection, IsDocument, CloseAfterStoring, WaitForExit;
        public int EntryId;
        public ScanMode ScanMode;
    }

    public class SearchOptions
    {
        public bool EagerlyRetrieveResults, NewWindow, OpenIfOneResult;
        public string Query;
        public LeftPane LeftPaneDisplay;
    }

    public class OpenOptions { }

    public class StartBusinessProcessOptions
    {
        public string BusinessProcessName;
        public bool ShowUI;
    }

    public class RepositoryConnection
    {
        private readonly Session session;

        internal RepositoryConnection(Session session)
        {
            this.session = session;
        }

        public string RepositoryName => session.Repository.Name;
        public string UserName => session.UserName;

        /// <summary>Accepted by Session.CreateFromSerializedLFConnectionString.</summary>
        public string GetConnectionString() => session.ConnectionString;
    }

    /// <summary>The stand-in client draws no windows, so every handle is zero.</summary>
    public class ClientWindow
    {
        internal ClientWindow(ClientInstance instance)
        {
            Instance = instance;
        }

        internal ClientInstance Instance { get; }
        public IntPtr Hwnd => IntPtr.Zero;

        public RepositoryConnection GetCurrentRepository() => new RepositoryConnection(Instance.Session);
    }

    public class DocumentViewer : ClientWindow
    {
        private readonly int id;

        internal DocumentViewer(ClientInstance instance, int id) : base(instance)
        {
            this.id = id;
        }

        public int GetDocumentId() => id;
    }

    public class MainWindow : ClientWindow
    {
        internal MainWindow(ClientInstance instance) : base(instance) { }

        private Session Session => Instance.Session;

        /// <summary>Runs the query on the repository; the ids are returned as a List&lt;int&gt;, best first.</summary>
        public IEnumerable<int> LaunchSearch(SearchOptions options)
        {
            var ids = new List<int>();
            using (var search = new Search(Session, options.Query))
            using (SearchResultListing listing = search.GetResultListing(new SearchListingSettings()))
            {
                for (int row = 1; row <= listing.RowCount; row++)
                    ids.Add((int)listing.GetDatum(row, SystemColumn.EntryId));
            }
            if (ids.Count == 1 && options.OpenIfOneResult)
            {
                if (Entry.GetEntryInfo(ids[0], Session).EntryType == EntryType.Document)
                    OpenDocumentById(ids[0], new OpenOptions());
                else
                    SetCurrentFolder(ids[0]);
            }
            return ids;
        }

        /// <summary>Opens a viewer on the document (9001 when it is no document).</summary>
        public void OpenDocumentById(int id, OpenOptions options)
        {
            if (Document.GetDocumentInfo(id, Session).EntryType != EntryType.Document)
                throw new ObnevioRepositoryException(9001);
            lock (Instance.Windows)
            {
                if (!Instance.Windows.OfType<DocumentViewer>().Any(v => v.GetDocumentId() == id))
                    Instance.Windows.Add(new DocumentViewer(Instance, id));
            }
        }

        public void SetCurrentFolder(int id)
        {
            if (Folder.GetFolderInfo(id, Session).EntryType != EntryType.Folder)
                throw new ObnevioRepositoryException(9001);
        }

        public void SetFocus() { }

        /// <summary>Records a start of the process on each entry in the store; 9507 when the user may not start it.</summary>
        public void StartBusinessProcess(List<int> entryIds, StartBusinessProcessOptions options)
        {
            BusinessProcessInfo process;
            using (BusinessProcessInfoReader reader = BusinessProcess.EnumByName(options.BusinessProcessName, Session))
                process = reader.FirstOrDefault();
            if (process == null)
                throw new ObnevioRepositoryException(9507);
            RepositoryStore.Update(d =>
            {
                d.ProcessStarts.AddRange(entryIds.Select(id => new StoreProcessStart { Process = process.Id, Entry = id, User = Session.UserName, Time = DateTime.Now }));
                return d.ProcessStarts.Count;
            });
        }
    }

    public class ClientInstance : IDisposable
    {
        internal ClientInstance(Session session)
        {
            Session = session;
        }

        internal Session Session { get; }
        internal List<ClientWindow> Windows { get; } = new List<ClientWindow>();

        public IEnumerable<ClientWindow> GetAllClientWindows()
        {
            lock (Windows)
                return Windows.ToList();
        }

        /// <summary>Releases this handle only; the client keeps running.</summary>
        public void Dispose() { }
    }

    /// <summary>
    /// The client is present only when appSettings "ClientAutomationEnabled" or the environment
    /// variable OBNEVIO_CLIENT_ENABLED is "true" or "1"; otherwise LogIn and LaunchScanning throw
    /// FileNotFoundException. Scanning takes its pages from the files in the store's "ScanInbox" folder.
    /// </summary>
    public class ClientManager : IDisposable
    {
        private static readonly List<ClientInstance> Running = new List<ClientInstance>();

        private static bool ClientPresent
        {
            get
            {
                string value = RepositoryStore.Setting("ClientAutomationEnabled", "OBNEVIO_CLIENT_ENABLED");
                return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
            }
        }

        public ClientInstance LogIn(LaunchOptions options, out MainWindow window)
        {
            var instance = new ClientInstance(SignIn(options));
            window = new MainWindow(instance);
            if (options.InitialFolderId > 0)
                window.SetCurrentFolder(options.InitialFolderId);
            instance.Windows.Add(window);
            lock (Running)
                Running.Add(instance);
            return instance;
        }

        public IEnumerable<ClientInstance> GetAllClientInstances()
        {
            lock (Running)
                return Running.ToList();
        }

        public IEnumerable<ClientWindow> GetAllClientWindows(ClientWindowType type)
        {
            return GetAllClientInstances().SelectMany(i => i.GetAllClientWindows())
                .Where(w => type == ClientWindowType.Main ? w is MainWindow : w is DocumentViewer).ToList();
        }

        /// <summary>Adds the inbox files, in name order, as pages of the document and removes them from the inbox.</summary>
        public void LaunchScanning(ScanOptions options)
        {
            using (SignIn(options))
            {
                string inbox = Path.Combine(RepositoryStore.Folder, "ScanInbox");
                string[] files = Directory.Exists(inbox) ? Directory.GetFiles(inbox).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
                RepositoryStore.Update(d =>
                {
                    StoreEntry document = d.Entry(options.EntryId);
                    if (document == null || document.Type != EntryType.Document)
                        throw new ObnevioRepositoryException(9001);
                    document.Pages.AddRange(files.Select(f => new StorePage { Image = File.ReadAllBytes(f) }));
                    return document.Pages.Count;
                });
                Array.ForEach(files, File.Delete);
            }
        }

        private static Session SignIn(SignInOptions options)
        {
            if (!ClientPresent)
                throw new FileNotFoundException("The Obnevio desktop client is not installed.", "Obnevio client");
            var registration = new RepositoryRegistration(options.ServerName, options.RepositoryName, 0, 0);
            var session = new Session();
            if (options.AuthenticationMode == AuthenticationMode.Cloud)
                session.LogIn(options.ServerName, new CloudTicket(options.SAML, null));
            else if (options.AuthenticationMode == AuthenticationMode.SAML)
                session.LogIn(registration, new Ticket(options.SAML));
            else if (!string.IsNullOrEmpty(options.UserName))
                session.LogIn(options.UserName, options.Password, registration);
            else
                session.LogIn(registration);
            return session;
        }

        public void Dispose() { }
    }
}
