using System.Collections.Generic;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Loads the properties and fields of the document open in the source window (else of the
    /// first open document) as "%(LFCEntryToken_...)" tokens.
    /// </summary>
    internal class LoadEntryTokensCurrentDoc : BusinessProcessSharedSessionWork, IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.LoadEntryTokensCurrentDoc");

        public LoadEntryTokensCurrentDoc(LFCStepDef stepDef) : base(stepDef)
        {
        }

        public string WorkName => string.Empty;

        public bool Execute(FlowContext context)
        {
            CurrentlyOpenDocument document = FindSourceDocument(context, LoadCurrentlyOpenDocuments());
            SessionEntryTokenResolver resolver = new SessionEntryTokenResolver();
            using (Session session = ShareConnection(document.ConnectionId))
            using (EntryInfo entry = Entry.GetEntryInfo(document.DocumentId, session))
            {
                resolver.ResetEntry(entry);
                List<LFCTokenValue> tokens = new List<LFCTokenValue>(resolver.GetSystemTokens());
                tokens.AddRange(resolver.GetFieldTokens());
                foreach (LFCTokenValue token in tokens)
                    context.AddOrUpdateToken(token.Name, token);
                log.InfoFormat("{0} tokens of entry {1}", tokens.Count, entry.Id);
            }
            return true;
        }

        /// <summary>
        /// The document in the source window, else the first; 20068 when none is open.
        /// </summary>
        internal static CurrentlyOpenDocument FindSourceDocument(FlowContext context, List<CurrentlyOpenDocument> documents)
        {
            if (documents.Count == 0)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.OpenDocumentAlreadyClosed);
            return documents.Find(d => d.WindowHandle.ToInt32() == context.SourceWindow) ?? documents[0];
        }
    }
}
