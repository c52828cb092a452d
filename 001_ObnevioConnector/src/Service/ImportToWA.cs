/*
 * Imports the source files into new documents through a web-access session, with one
 * ImportDocToWA.ImportEntry call per file. It uses the same source list, tokens, progress dialog,
 * failure counting and post-processing as ImportToClient. Imported entries are queued for the
 * following workflow, and the step's business process starts once on all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// ImportToClient through the web-access server: each source goes through ImportDocToWA.
    /// </summary>
    internal class ImportToWA : BusinessProcessWorkWithWA
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ImportToWA");
        private readonly LFCStepDef _stepDef;

        public ImportToWA(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
        }

        public override string WorkName => Resources.STR_IMPORTING_DOC;

        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            List<string> files = ImportToClient.GetSourceFiles(context, _stepDef);
            WebAccessClientLib session;
            // An empty list succeeds with nothing done; a session that cannot be obtained returns
            // false.
            if (files.Count == 0 || !TryGetSession(context, out session))
                return files.Count == 0;
            using (session)
            {
                if (!session.HasFeatureRight(FeatureRights.Import))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.NoImportRight);
                IProgressDialogProvider progress = ImportToClient.CreateProgress(context, files.Count);
                ImportDocToWA importer = new ImportDocToWA();
                // Byte progress within a file; Math.Max keeps a zero total from dividing by zero.
                // Example: 512 of 2048 bytes reports 25. The per-file update in the loop writes to
                // the same dialog.
                importer.ReportPercent += (sender, e) => progress?.OnProgressUpdate(new PercentArgs((int)(100 * e.CurrentSize / Math.Max(1, e.TotalSize))));
                List<int> entryIds = new List<int>();
                List<string> imported = new List<string>();
                int failed = 0;
                foreach (string file in files)
                {
                    if (context.IsForceTerminated || progress != null && progress.IsCancel)
                        break;
                    ImportToClient.SetFileTokens(context, file);
                    // A new prompt for each file, so a password request names the file being
                    // imported.
                    importer.PDFPasswordProvider = new PDFPasswordPrompt(file, context);
                    try
                    {
                        int id = importer.ImportEntry(session, Repository, file, _stepDef, context);
                        entryIds.Add(id);
                        imported.Add(file);
                        // Only the repository is recorded for the workflow entry, with no server.
                        context.AddWorkflowStartingEntry(new WfInstanceEntryData { Id = id, Repository = Repository });
                    }
                    catch (Exception e)
                    {
                        failed++;
                        log.Error("import of " + file, e);
                        progress?.OnImportErrorOccur(new ErrorReportArgs(file, e));
                    }
                    progress?.OnProgressUpdate(new PercentArgs(100 * (entryIds.Count + failed) / files.Count));
                }
                // Only files that imported are deleted or moved.
                ImportToClient.PostProcessSources(context, _stepDef, imported, progress);
                progress?.OnComplete(!progress.IsCancel, failed, files.Count);
                if (!string.IsNullOrEmpty(BusinessProcessName) && entryIds.Count > 0)
                    StartBusinessProcess(context, session, entryIds);
            }
            log.Info("end");
            return true;
        }
    }
}
