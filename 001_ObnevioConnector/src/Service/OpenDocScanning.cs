using System;
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Launches scanning into the document open in the source window of the desktop client.
    /// </summary>
    internal class OpenDocScanning : BusinessProcessSharedSessionWork, IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenDocScanning");

        public OpenDocScanning(LFCStepDef stepDef) : base(stepDef)
        {
            foreach (LFCAttributeDef attribute in stepDef.Attributes)
            {
                if (attribute.Name == BuiltInConstant.ScanMode)
                {
                    ScanMode mode;
                    Enum.TryParse(attribute.Value, out mode);
                    LFScanMode = mode;
                }
                else if (attribute.Name == BuiltInConstant.WaitScanExit)
                    WaitForScanExit = StringUtils.GetBooleanValue(attribute.Value, false);
                else if (attribute.Name == BuiltInConstant.CloseAfterStore)
                    CloseAfterStore = StringUtils.GetBooleanValue(attribute.Value, false);
            }
        }

        public ScanMode LFScanMode { get; private set; }

        public bool WaitForScanExit { get; private set; }

        public bool CloseAfterStore { get; private set; }

        public string WorkName => Resources.STR_OPENING_SCAN;

        public bool Execute(FlowContext context)
        {
            if (!SupportScanUtil.DetectScanInstalled())
                throw new CALDADORServiceException(CALDADORServiceErrorCode.ScanningNotInstalled);
            if (SupportScanUtil.DetectScanRun())
                throw new CALDADORServiceException(CALDADORServiceErrorCode.NoMultipleScanning);
            CurrentlyOpenDocument document = LoadEntryTokensCurrentDoc.FindSourceDocument(context, LoadCurrentlyOpenDocuments());
            using (Session session = ShareConnection(document.ConnectionId))
            {
                if (!session.HasAllFeatureRights(FeatureRights.CreateEntries))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.NoScanRight);
            }
            ScanOptions options = new ScanOptions();
            options.ServerName = document.ServerName;
            options.RepositoryName = document.RepoName;
            options.AuthenticationMode = AuthenticationMode.WindowsAuthentication;
            options.IsDocument = true;
            options.EntryId = document.DocumentId;
            options.ScanMode = LFScanMode;
            options.CloseAfterStoring = CloseAfterStore;
            options.WaitForExit = WaitForScanExit;
            using (ClientManager manager = new ClientManager())
                manager.LaunchScanning(options);
            log.InfoFormat("scanning into {0} launched", document.DocumentId);
            if (WaitForScanExit)
                context.InvokeOnUIThread(() => RefreshWindow(document.WindowHandle));
            return true;
        }
    }
}
