/*
 * Imports the source files, as pages or as electronic files, into the document open in the desktop
 * client, reusing that document's connection. It then reassigns the document's template and fields
 * from the step. Afterwards the document is queued for the following workflow, the business
 * process may start on it, and its window is refreshed through the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.DocumentServices;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Imports the sources into the document open in the source window of the desktop client,
    /// then applies the step's template and fields to it; a workflow after it starts on that
    /// document, and so does the step's business process.
    /// </summary>
    internal class ImportToCurrentDoc : BusinessProcessSharedSessionWork, IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ImportToCurrentDoc");
        private readonly LFCStepDef _stepDef;

        public ImportToCurrentDoc(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
        }

        public string WorkName => Resources.STR_IMPORTING_DOC;

        public bool Execute(FlowContext context)
        {
            // Throws when no document is open; the document in the source window is chosen over
            // the first one.
            CurrentlyOpenDocument document = LoadEntryTokensCurrentDoc.FindSourceDocument(context, LoadCurrentlyOpenDocuments());
            List<string> files = ImportToClient.GetSourceFiles(context, _stepDef);
            using (Session session = ShareConnection(document.ConnectionId))
            using (DocumentInfo entry = Document.GetDocumentInfo(document.DocumentId, session))
            {
                DocumentImporter importer = new DocumentImporter(entry);
                // There is no per-file catch: a missing or failing file stops the step and leaves
                // the earlier files imported.
                foreach (string file in files)
                {
                    if (!File.Exists(file))
                        throw new CALDADORServiceException(CALDADORServiceErrorCode.ImportDocumentNotFound, file);
                    ImportToClient.SetFileTokens(context, file);
                    string type = ImportDocToWA.GetDocumentType(file);
                    if (type == "Image")
                        importer.ImportImage(file);
                    else if (type == "Text")
                        importer.ImportText(file);
                    else
                        importer.ImportElectronicFile(file, ImportDocToWA.GetMimeType(file), false);
                }
                // Runs even when no file was imported. An empty mode keeps the original template;
                // any other value must be the enum's number, since Convert.ToInt32 throws on other
                // text.
                string mode = WorkflowStarter.Attribute(_stepDef, BuiltInConstant.AssignTemplateMode);
                AssignFields assign = new AssignFields();
                assign.TemplateName = WorkflowStarter.Attribute(_stepDef, BuiltInConstant.NewTemplate);
                // The document's current fields are read first, so assignment starts from them.
                assign.GetOldFields = true;
                assign.RemoveFieldsFromTemplate = StringUtils.GetBooleanValue(WorkflowStarter.Attribute(_stepDef, BuiltInConstant.RemoveOldFields), false);
                assign.AssignTemplateValueMode = string.IsNullOrEmpty(mode) ? AssignTemplateMode.KeepOriginalTemplate : (AssignTemplateMode)Convert.ToInt32(mode);
                assign.Run(entry, context, session, new TokenUtility(context), _stepDef);
            }
            // Queued after the session and entry are disposed, from the ids of the open document.
            context.AddWorkflowStartingEntry(new WfInstanceEntryData { Id = document.DocumentId, Repository = document.RepoName, Server = document.ServerName });
            if (!string.IsNullOrEmpty(_bpName))
                StartBusinessProcess(context, new List<CurrentlyOpenDocument> { document });
            context.InvokeOnUIThread(() => RefreshWindow(document.WindowHandle));
            log.InfoFormat("{0} files imported into {1}", files.Count, document.DocumentId);
            return true;
        }
    }
}
