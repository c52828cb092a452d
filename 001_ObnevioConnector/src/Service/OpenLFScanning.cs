/*
 * Runs a workflow step that creates a document entry and opens the scanning client on it. The
 * constructor reads the scan mode and the wait flag from the step's attributes. Execute first
 * requires scanning to be installed and not already running. It then opens a session, checks the
 * user name and the create-entries right, creates the document through CreateDocument and launches
 * scanning. When WaitForScanExit is set, Execute then deletes a document left with no pages, or
 * registers it as a workflow entry and may start the business process.
 */
using Obnevio.ClientAutomation;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using LFC.Workflow.ClientLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obnevio.Connector.Service
{
    internal class OpenLFScanning : BusinessProcessWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.OpenLFScanning");

        private LFCStepDef _workerDef;

        public OpenLFScanning(LFCStepDef stepDef) : base(stepDef)
        {
            _workerDef = stepDef;

            foreach (LFCAttributeDef attribute in stepDef.Attributes)
            {
                if (attribute.Name == BuiltInConstant.ScanMode)
                {
                    ScanMode scanMode;
                    // An unparseable scan mode falls back to the enum's default value instead of
                    // failing.
                    if (!Enum.TryParse(attribute.Value, out scanMode))
                    {
                        scanMode = default(ScanMode);
                    }
                    LFScanMode = scanMode;
                }
                else if (attribute.Name == BuiltInConstant.WaitScanExit)
                {
                    bool waitScanExit = false;
                    // An unparseable wait flag leaves WaitForScanExit false.
                    if (bool.TryParse(attribute.Value, out waitScanExit))
                    {
                        WaitForScanExit = waitScanExit;
                    }
                }
            }
        }

        public bool CloseAfterStore { get; private set; }

        public ScanMode LFScanMode { get; private set; }

        public bool WaitForScanExit { get; private set; }

        public override string WorkName => Resources.STR_OPENING_SCAN;

        public override bool Execute(FlowContext context)
        {
            log.Info("start");
            if (!SupportScanUtil.DetectScanInstalled())
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.ScanningNotInstalled);
            }
            if (SupportScanUtil.DetectScanRun())
            {
                throw new LFCServiceException(CALDADORServiceErrorCode.NoMultipleScanning);
            }
            int entryId = 0;
            Session session;
            string samlToken;
            string cloudServerHost;
            if (TryGetSession(context, out session, out samlToken, out cloudServerHost))
            {
                // Without Windows or LFDS authentication, a user name containing a backslash is
                // rejected before anything is created.
                if (!WindowsAuth && !LFDSAuth && UserName.Contains('\\'))
                    throw new LFCServiceException(CALDADORServiceErrorCode.ScanningDomainAccountNotSupport); // UserName contains backslash when it is not windows auth

                // Test if user has create entry right
                if (!session.HasAllFeatureRights(FeatureRights.CreateEntries))
                {
                    throw new LFCServiceException(CALDADORServiceErrorCode.NoScanRight);
                }

                using (session)
                {
                    // create the child entry and tag if needed
                    CreateDocument create = new CreateDocument(_workerDef, session);
                    // The created entry's id is used. A value of zero or less skips scanning
                    // entirely.
                    entryId = create.Execute(context);

                    // launch the Obnevio scanning
                    if (entryId > 0)
                    {
                        using (ClientManager mgr = new ClientManager())
                        {
                            log.Info("initialize client manager");
                            // specify the scan options
                            ScanOptions options = new ScanOptions();

                            // server and repository to access
                            options.ServerName = LFServer;
                            options.RepositoryName = Repository;

                            // specify your user credentials
                            options.AuthenticationMode = AuthenticationMode.WindowsAuthentication;
                            // The order of checks sets precedence. Cloud uses SAML with the cloud
                            // host as server and repository. Otherwise a non-empty user name sends
                            // credentials even if LFDS is set. Only then does LFDS SAML apply, and
                            // if none of these match, Windows authentication stays.
                            if (IsCloud)
                            {
                                options.AuthenticationMode = AuthenticationMode.LFCloudSAMLAuthentication;
                                options.SAML = samlToken;
                                options.ServerName = cloudServerHost;
                                options.RepositoryName = cloudServerHost;
                            }
                            else if (!string.IsNullOrEmpty(UserName))
                            {
                                options.UserName = UserName;
                                string pswd = StringUtils.GetStringFromSecureString(Password);
                                options.Password = pswd;
                            }
                            else if (LFDSAuth)
                            {
                                options.AuthenticationMode = AuthenticationMode.LFServerSAMLAuthentication;
                                options.SAML = samlToken;
                            }

                            // whether to close the scanner after scanning
                            options.CloseAfterStoring = CloseAfterStore;

                            // whether it is a document or a folder
                            options.IsDocument = true;
                            // The SSL flag is passed as a separate option rather than as a port in
                            // the server name.
                            options.IsSecureConnection = IsSSL;
                            // specify the ID of the document to add to
                            options.EntryId = entryId;

                            // scanning mode
                            options.ScanMode = LFScanMode;

                            // whether to wait till the client exits
                            options.WaitForExit = WaitForScanExit;

                            // start scanning
                            mgr.LaunchScanning(options);
                            log.Info("scanning launched");
                        }

                        // The page count is checked only in this mode; the same flag is passed to
                        // the scanner as WaitForExit. Without it, the new entry is neither cleaned
                        // up nor added to the workflow.
                        if (WaitForScanExit)
                        {
                            // Delete the document which has 0 pages
                            DocumentInfo docInfo = Document.GetDocumentInfo(entryId, session);
                            if (docInfo.PageCount == 0)
                            {
                                // The delete is committed by Save, so a scan that stored no pages
                                // leaves no empty document behind.
                                docInfo.Delete();
                                docInfo.Save();
                                log.Info("scanning empty doc deleted");
                            }
                            else
                            {
                                // The entry is recorded with the session's repository and server
                                // names, which for cloud are the names the session reports.
                                context.AddWorkflowStartingEntry(new WfInstanceEntryData() { Id = entryId, Repository = session.Repository.Name, Server = session.Repository.ServerName });
                                if (!string.IsNullOrEmpty(BusinessProcessName))
                                {
                                    StartBusinessProcess(context, session, new List<int>() { entryId });
                                }
                            }
                        }
                    }
                }
            }

            log.Info("end");
            return true;
        }
    }
}
