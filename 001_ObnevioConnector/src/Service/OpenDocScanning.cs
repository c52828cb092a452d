/*
 * Starts the scanning application on the document open in the desktop client. First it checks that
 * scanning is installed and not already running, and that the document's session may create
 * entries. Sign-in uses an OpenLFScanning built from the same step, and the resulting credentials
 * go into ScanOptions. Only when the step waits for scanning to exit is the document queued for
 * the following workflow, the business process started and the window refreshed.
 */
using System;
using System.Collections.Generic;
using LFC.Workflow.ClientLib;
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Launches scanning into the document open in the source window of the desktop client,
    /// signed in as the step says, in OpenLFScanning's order: cloud, then a user name, then the
    /// directory server, else Windows. Once a scan waited for has ended, a workflow after it
    /// starts on the document, and so does the step's business process.
    /// </summary>
    internal class OpenDocScanning : BusinessProcessSharedSessionWork, IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenDocScanning");

        /// <summary>
        /// The step's sign-in, done as OpenLFScanning does it.
        /// </summary>
        private readonly OpenLFScanning _signIn;

        public OpenDocScanning(LFCStepDef stepDef) : base(stepDef)
        {
            // Built from the same step definition, so it reads the step's own sign-in attributes.
            _signIn = new OpenLFScanning(stepDef);
            foreach (LFCAttributeDef attribute in stepDef.Attributes)
            {
                if (attribute.Name == BuiltInConstant.ScanMode)
                {
                    ScanMode mode;
                    // An unparsable value leaves mode at the enum's default, which TryParse sets
                    // on failure.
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
            // Installed is checked before running, so each failure gives its own error.
            if (!SupportScanUtil.DetectScanInstalled())
                throw new CALDADORServiceException(CALDADORServiceErrorCode.ScanningNotInstalled);
            if (SupportScanUtil.DetectScanRun())
                throw new CALDADORServiceException(CALDADORServiceErrorCode.NoMultipleScanning);
            CurrentlyOpenDocument document = LoadEntryTokensCurrentDoc.FindSourceDocument(context, LoadCurrentlyOpenDocuments());
            // The shared session only checks the right and is disposed before scanning starts.
            using (Session session = ShareConnection(document.ConnectionId))
            {
                if (!session.HasAllFeatureRights(FeatureRights.CreateEntries))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.NoScanRight);
            }
            ScanOptions options = new ScanOptions();
            options.ServerName = document.ServerName;
            options.RepositoryName = document.RepoName;
            // The default is the document's own server and repository with Windows authentication.
            // The sign-in below replaces it only when the step doesn't ask for Windows
            // authentication and names either cloud or a server.
            options.AuthenticationMode = AuthenticationMode.WindowsAuthentication;
            if (!_signIn.WindowsAuth && (_signIn.IsCloud || !string.IsNullOrEmpty(_signIn.LFServer)))
            {
                // A sign-in that fails or is cancelled ends the step as successful, without
                // scanning.
                if (!_signIn.TryGetSession(context, out Session signedIn, out string samlToken, out string cloudServerHost))
                    return true;
                // The session itself isn't kept; only the SAML token and cloud host it produced go
                // into the options.
                signedIn.Dispose();
                if (_signIn.IsCloud)
                {
                    options.AuthenticationMode = AuthenticationMode.LFCloudSAMLAuthentication;
                    options.SAML = samlToken;
                    options.ServerName = cloudServerHost;
                    // For cloud, the host stands for both the server and the repository.
                    options.RepositoryName = cloudServerHost;
                }
                else if (!string.IsNullOrEmpty(_signIn.UserName))
                {
                    options.UserName = _signIn.UserName;
                    // The scanning options take the password as plain text.
                    options.Password = StringUtils.GetStringFromSecureString(_signIn.Password);
                }
                else if (_signIn.LFDSAuth)
                {
                    options.AuthenticationMode = AuthenticationMode.LFServerSAMLAuthentication;
                    // When none of the three branches applies, the options keep Windows
                    // authentication.
                    options.SAML = samlToken;
                }
            }
            options.IsDocument = true;
            options.EntryId = document.DocumentId;
            options.ScanMode = LFScanMode;
            options.CloseAfterStoring = CloseAfterStore;
            options.WaitForExit = WaitForScanExit;
            // The manager is disposed right after the launch; WaitForExit is passed on in the
            // options.
            using (ClientManager manager = new ClientManager())
                manager.LaunchScanning(options);
            log.InfoFormat("scanning into {0} launched", document.DocumentId);
            // Without waiting, none of the follow-ups below runs.
            if (WaitForScanExit)
            {
                context.AddWorkflowStartingEntry(new WfInstanceEntryData { Id = document.DocumentId, Repository = document.RepoName, Server = document.ServerName });
                if (!string.IsNullOrEmpty(_bpName))
                    StartBusinessProcess(context, new List<CurrentlyOpenDocument> { document });
                context.InvokeOnUIThread(() => RefreshWindow(document.WindowHandle));
            }
            return true;
        }
    }
}
