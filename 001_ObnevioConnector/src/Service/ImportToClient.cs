/*
 * Imports a list of files into new repository documents through a desktop-client session, then
 * deletes or moves the sources that imported. Execute takes the list from GetSourceFiles and sets
 * the per-file tokens. It then creates one entry per file and fills it through Import, which picks
 * the image, text, electronic or PDF path and prompts for PDF passwords. Step attributes override
 * the user's import settings. Failures are counted per file and reported to an optional progress
 * dialog. GetSourceFiles, CreateProgress, SetFileTokens and PostProcessSources are static helpers
 * that ImportToWA and ImportToCurrentDoc call too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.DocumentServices;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Imports the flow's import files (/ImportFile), else the step's source file or the files of
    /// its source folder that match its pattern, each into a new document (folder, name, template,
    /// volume and fields of the step), then deletes or moves the imported sources.
    /// </summary>
    internal class ImportToClient : BusinessProcessWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.ImportToClient");
        /// <summary>
        /// Token names that SetFileTokens sets for each file; FileNameToken is also the entry name
        /// used when the step gives none.
        /// </summary>
        internal const string FileNameToken = "%(FileName)";
        internal const string FilePathToken = "%(FilePath)";
        private readonly LFCStepDef _stepDef;

        public ImportToClient(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
        }

        public override string WorkName => Resources.STR_IMPORTING_DOC;

        private string Attribute(string name) => WorkflowStarter.Attribute(_stepDef, name);

        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            List<string> files = GetSourceFiles(context, _stepDef);
            Session session;
            // An empty list is a successful no-op and returns true; a session that cannot be
            // obtained returns false. Either way nothing is created.
            if (files.Count == 0 || !TryGetSession(context, out session, out _, out _))
                return files.Count == 0;
            using (session)
            {
                // The right is checked before any entry is created, so a user without it gets one
                // error rather than a failure for each file.
                if (!session.HasAllFeatureRights(FeatureRights.CreateEntries))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.NoImportRight);
                // The user's import settings are the defaults passed to each attribute read below,
                // so the step's own values win. For the resolution, a non-integer attribute such
                // as "high" falls back to settings.PdfImportResolution.
                ImportDocSettings settings = ImportDocSettingsFactory.GetUserAtrributes(session);
                bool retainExtension = StringUtils.GetBooleanValue(Attribute(BuiltInConstant.RetainEdocFileExtension), settings.RetainEdocFileExtensions);
                bool extractText = StringUtils.GetBooleanValue(Attribute(BuiltInConstant.ExtractEdocText), settings.ExtractEdocTextOnImportFlags);
                int resolution;
                PdfImportOptions pdf = new PdfImportOptions
                {
                    GeneratePages = StringUtils.GetBooleanValue(Attribute(BuiltInConstant.GeneratePdfPages), settings.GeneratePagesOnPdfImport),
                    KeepPdf = StringUtils.GetBooleanValue(Attribute(BuiltInConstant.KeepPDFFile), settings.KeepPDFFile),
                    Monochrome = StringUtils.GetBooleanValue(Attribute(BuiltInConstant.PdfImportMonochrome), settings.PdfImportMonochrome),
                    ConvertAnnotations = StringUtils.GetBooleanValue(Attribute(BuiltInConstant.ConvertPdfAnnotation), settings.ConvertPdfAnnotsWhenGeneratingPages),
                    Resolution = int.TryParse(Attribute(BuiltInConstant.PdfImportResolution), out resolution) ? resolution : settings.PdfImportResolution
                };
                string name = Attribute(BuiltInConstant.LFDocumentName) ?? FileNameToken;
                string volume = Attribute(BuiltInConstant.VolumeName);

                IProgressDialogProvider progress = CreateProgress(context, files.Count);
                List<int> entryIds = new List<int>();
                List<string> imported = new List<string>();
                int failed = 0;
                foreach (string file in files)
                {
                    // Cancellation is checked before each file. Files not reached are neither
                    // counted as failed nor post-processed, but OnComplete still receives the full
                    // file count.
                    if (context.IsForceTerminated || progress != null && progress.IsCancel)
                        break;
                    // Runs before the entry is created, so the context holds this file's name,
                    // path and folder tokens rather than the previous file's.
                    SetFileTokens(context, file);
                    try
                    {
                        if (!File.Exists(file))
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.ImportDocumentNotFound, file);
                        string type = ImportDocToWA.GetDocumentType(file);
                        string extension = Path.GetExtension(file);
                        // Only an electronic file gets its extension appended, and only when the
                        // name doesn't already end with it. Example: name "%(FileName)", file
                        // "report.docx" and retainExtension true give "%(FileName).docx"; the name
                        // "report.docx" stays as it is.
                        string entryName = type == "Electronic" && retainExtension && !name.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? name + extension : name;
                        using (DocumentInfo document = new CreateDocument(_stepDef, session).CreateEntry(context, entryName, volume))
                        {
                            try
                            {
                                Import(context, new DocumentImporter(document), file, type, extractText, pdf);
                            }
                            catch
                            {
                                // A failed import deletes the entry just created and saves that
                                // deletion, then rethrows so the outer catch counts the file as
                                // failed.
                                document.Delete();
                                document.Save();
                                throw;
                            }
                            // Reached only after a successful import. The entry joins the ids for
                            // the business process and is queued for the workflow that follows.
                            entryIds.Add(document.Id);
                            context.AddWorkflowStartingEntry(new WfInstanceEntryData { Id = document.Id, Repository = session.Repository.Name, Server = session.Repository.ServerName });
                        }
                        // Only files that imported are later deleted or moved; failed ones stay
                        // where they are.
                        imported.Add(file);
                    }
                    catch (Exception e)
                    {
                        failed++;
                        log.Error("import of " + file, e);
                        progress?.OnImportErrorOccur(new ErrorReportArgs(file, e));
                    }
                    // Successes and failures both advance the bar, with integer division: with 3
                    // files, the first reports 100*1/3 = 33 and the last reports 100.
                    progress?.OnProgressUpdate(new PercentArgs(100 * (entryIds.Count + failed) / files.Count));
                }
                // Runs even after a cancel, on the files imported so far.
                PostProcessSources(context, _stepDef, imported, progress);
                progress?.OnComplete(!progress.IsCancel, failed, files.Count);
                // The business process starts once for all new entries, and only when one is named
                // and at least one import succeeded.
                if (!string.IsNullOrEmpty(BusinessProcessName) && entryIds.Count > 0)
                    StartBusinessProcess(context, session, entryIds);
            }
            log.Info("end");
            return true;
        }

        /// <summary>
        /// Images and text become pages, a PDF (password asked when needed) and any other file the
        /// electronic file.
        /// </summary>
        private static void Import(FlowContext context, DocumentImporter importer, string file, string type, bool extractText, PdfImportOptions pdf)
        {
            // type comes from ImportDocToWA.GetDocumentType. A file that is neither image nor text
            // takes the PDF path only by its .pdf extension; otherwise it is stored as an
            // electronic file with its MIME type.
            if (type == "Image")
                importer.ImportImage(file);
            else if (type == "Text")
                importer.ImportText(file);
            else if (!string.Equals(Path.GetExtension(file), ".pdf", StringComparison.OrdinalIgnoreCase))
                importer.ImportElectronicFile(file, ImportDocToWA.GetMimeType(file), extractText);
            else
            {
                SecureString password = null;
                // The first attempt runs with no password and failed false. After each
                // PdfPasswordRequiredException the increment sets failed true, so the prompt can
                // tell a first request from a rejected password. The loop runs until the import
                // succeeds or the user cancels.
                for (bool failed = false; ; failed = true)
                {
                    try
                    {
                        importer.ImportPdf(file, StringUtils.GetStringFromSecureString(password), pdf);
                        return;
                    }
                    catch (PdfPasswordRequiredException)
                    {
                        // Cancelling the prompt ends the loop with PdfImportCancelled, which
                        // Execute counts as a failed file.
                        if (!new PDFPasswordPrompt(file, context).TryGetPassword(failed, out password, out _))
                            throw new CALDADORServiceException(CALDADORServiceErrorCode.PdfImportCancelled, file);
                    }
                }
            }
        }

        /// <summary>
        /// The progress dialog where the flow shows its loading mark; null (no progress shown)
        /// for a flow without one.
        /// </summary>
        internal static IProgressDialogProvider CreateProgress(FlowContext context, int count)
        {
            // Callers use ?. on the result, so a flow without a loading mark imports with no
            // dialog.
            return context.LoadingMaskProvider == null ? null : OpenProgress(context, count);
        }

        private static IProgressDialogProvider OpenProgress(FlowContext context, int count)
        {
            // More than one file gets the multi-file dialog; a single file gets the
            // single-progress one.
            IProgressDialogProvider progress = count > 1 ? new CALDADORProgressDialogViewModel(context) : new CALDADORSingleProgressDialogViewModel(context);
            progress.OnInitialize(context.ContextWindow);
            return progress;
        }

        /// <summary>
        /// The flow's import files, else the step's source path (tokens substituted): the file
        /// itself, or the files of the folder that match the pattern ("*" when none), by name.
        /// </summary>
        internal static List<string> GetSourceFiles(FlowContext context, LFCStepDef stepDef)
        {
            // A copy is returned, so callers never change the context's list.
            if (context.ImportSourceFiles != null && context.ImportSourceFiles.Count > 0)
                return new List<string>(context.ImportSourceFiles);
            // Tokens in the path are substituted first; a missing attribute becomes an empty path.
            string source = new TokenUtility(context).SubstituteTokens(WorkflowStarter.Attribute(stepDef, BuiltInConstant.SourceFilePath) ?? string.Empty, true);
            // A path that is not an existing folder is taken as one file, even if it doesn't
            // exist; the import then reports it as not found. An empty path gives no files.
            if (!Directory.Exists(source))
                return string.IsNullOrEmpty(source) ? new List<string>() : new List<string> { source };
            string pattern = WorkflowStarter.Attribute(stepDef, BuiltInConstant.Pattern);
            // Sorted by full path without regard to case, so "A.tif" comes before "b.tif" and the
            // import order doesn't depend on what Directory.GetFiles returns.
            return Directory.GetFiles(source, string.IsNullOrEmpty(pattern) ? "*" : pattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// %(FileName) (without extension), %(FilePath) (with "/") and %(SourceFolder) of the file.
        /// </summary>
        internal static void SetFileTokens(FlowContext context, string file)
        {
            // Example: "C:\In\scan 1.tif" gives FileName "scan 1", FilePath "C:/In/scan 1.tif" and
            // SourceFolder "C:\In".
            SetToken(context, FileNameToken, Path.GetFileNameWithoutExtension(file));
            SetToken(context, FilePathToken, file.Replace('\\', '/'));
            SetToken(context, BuiltInConstant.SourceFolderTokenName, Path.GetDirectoryName(file));
        }

        private static void SetToken(FlowContext context, string name, string value)
        {
            // A single-valued string token; AddOrUpdateToken replaces the value the previous file
            // left.
            LFCTokenValue token = new LFCTokenValue { Name = name, Type = LFCTokenType.String };
            token.Value.Add(value);
            context.AddOrUpdateToken(name, token);
        }

        /// <summary>
        /// PostAction Delete removes the imported sources, Move moves them into DestinationFolder
        /// (tokens substituted, created when missing; a taken name gets " (2)"...).
        /// </summary>
        internal static void PostProcessSources(FlowContext context, LFCStepDef stepDef, List<string> files, IProgressDialogProvider progress)
        {
            string action = WorkflowStarter.Attribute(stepDef, BuiltInConstant.PostAction);
            PostProcess postProcess;
            // No action, an unrecognised one, or None leaves the sources in place. Case is
            // ignored, so "delete" also works.
            if (string.IsNullOrEmpty(action) || !Enum.TryParse(action, true, out postProcess) || postProcess == PostProcess.None)
                return;
            // The destination is resolved once, for all files.
            string destination = new TokenUtility(context).SubstituteTokens(WorkflowStarter.Attribute(stepDef, BuiltInConstant.DestinationFolder) ?? string.Empty, true);
            foreach (string file in files)
            {
                try
                {
                    if (postProcess == PostProcess.Delete)
                    {
                        File.Delete(file);
                        continue;
                    }
                    // Does nothing when the folder already exists.
                    Directory.CreateDirectory(destination);
                    string target = Path.Combine(destination, Path.GetFileName(file));
                    // Example: moving "a.pdf" where "a.pdf" and "a (2).pdf" already exist tries "a
                    // (2).pdf", then settles on "a (3).pdf".
                    for (int n = 2; File.Exists(target); n++)
                        target = Path.Combine(destination, string.Format("{0} ({1}){2}", Path.GetFileNameWithoutExtension(file), n, Path.GetExtension(file)));
                    File.Move(file, target);
                }
                catch (Exception e)
                {
                    // A file that can't be deleted or moved is logged and reported, and the rest
                    // are still processed.
                    log.Error("post-processing of " + file, e);
                    progress?.OnPostProcessErrorOccur(new ErrorReportArgs(file, e));
                }
            }
        }
    }
}
