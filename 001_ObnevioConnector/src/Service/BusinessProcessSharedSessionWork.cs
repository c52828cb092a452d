/*
 * Works on the documents already open in the running desktop clients. LoadCurrentlyOpenDocuments
 * finds each document viewer, reopens its connection through ShareConnection and records the
 * document's id, name, window and repository. StartBusinessProcess then groups those records by
 * connection and passes each group to BusinessProcessWork's static start. The process name and
 * parameter mappings are read from the step once, in the constructor. FocusWindow and
 * RefreshWindow act on a viewer's window handle taken from the same records.
 */
using System.Collections.Generic;
using System.Linq;
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Base of the works on the documents open in the desktop client: they use the client's own
    /// connection instead of signing in.
    /// </summary>
    internal abstract class BusinessProcessSharedSessionWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.BusinessProcessSharedSessionWork");
        protected string _bpName;
        private readonly List<LFCElementDef> _parameters;

        protected BusinessProcessSharedSessionWork(LFCStepDef stepDef)
        {
            // A step without a BusinessProcessName attribute leaves _bpName null. The failure then
            // comes from the static start, which throws BusinessProcessNotConfig, and not from
            // here.
            LFCAttributeDef name = stepDef.Attributes.Find(a => a.Name == BuiltInConstant.BusinessProcessName);
            _bpName = name == null ? null : name.Value;
            // The WFParameterMapping elements are kept as they are. Their tokens are substituted
            // only when a process starts, so they use the context at that moment.
            _parameters = stepDef.Elements.FindAll(e => e.Name == BuiltInConstant.WFParameterMapping);
        }

        /// <summary>
        /// The documents in the document viewers of the running clients.
        /// </summary>
        public List<CurrentlyOpenDocument> LoadCurrentlyOpenDocuments()
        {
            List<CurrentlyOpenDocument> documents = new List<CurrentlyOpenDocument>();
            using (ClientManager manager = new ClientManager())
            {
                foreach (ClientWindow window in manager.GetAllClientWindows(ClientWindowType.DocumentViewer))
                {
                    // The cast still skips any returned window that is not a DocumentViewer.
                    DocumentViewer viewer = window as DocumentViewer;
                    if (viewer == null)
                        continue;
                    string connection = viewer.GetCurrentRepository().GetConnectionString();
                    // The session and the entry info are disposed for each viewer. The record
                    // keeps only the ids, names and handle read from them.
                    using (Session session = ShareConnection(connection))
                    using (EntryInfo entry = Entry.GetEntryInfo(viewer.GetDocumentId(), session))
                    {
                        documents.Add(new CurrentlyOpenDocument
                        {
                            ConnectionId = connection,
                            DocumentId = entry.Id,
                            DocumentName = entry.Name,
                            WindowHandle = viewer.Hwnd,
                            RepoName = session.Repository.Name,
                            ServerName = session.Repository.ServerName
                        });
                    }
                }
            }
            log.InfoFormat("{0} documents are open", documents.Count);
            return documents;
        }

        /// <summary>
        /// A session on the client's connection; 20058 when it cannot be shared.
        /// </summary>
        public Session ShareConnection(string connectionId)
        {
            try
            {
                return Session.CreateFromSerializedLFConnectionString(connectionId);
            }
            catch (ObnevioRepositoryException e)
            {
                // A repository failure is wrapped as the inner exception, so callers see one
                // service error code whenever a client connection cannot be reused.
                throw new CALDADORServiceException(CALDADORServiceErrorCode.NoClonedConnection, e);
            }
        }

        /// <summary>
        /// Starts the step's business process on the documents, once per client connection.
        /// </summary>
        public void StartBusinessProcess(FlowContext context, List<CurrentlyOpenDocument> documents)
        {
            // Documents on the same connection share one session and one start. For example, two
            // viewers on one connection showing ids 12 and 40 give a single Start call with [12,
            // 40].
            foreach (IGrouping<string, CurrentlyOpenDocument> group in documents.GroupBy(d => d.ConnectionId))
            {
                using (Session session = ShareConnection(group.Key))
                    BusinessProcessWork.StartBusinessProcess(context, session, group.Select(d => d.DocumentId).ToList(), _bpName, _parameters);
            }
        }

        public void FocusWindow(System.IntPtr hwnd)
        {
            WindowManageUtil.ForceForegroundWindow(hwnd);
        }

        /// <summary>
        /// The viewer reloads the document on F5.
        /// </summary>
        public void RefreshWindow(System.IntPtr hwnd)
        {
            SendKeyUtil.SendKey("{F5}", hwnd.ToInt32());
        }
    }
}
