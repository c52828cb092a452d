using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Base of the works that reach the repository through the web-access server: its address,
    /// repository and time-out from the step, the sign-in (prompted user name and password, kept
    /// for the same server and repository while the program runs) and the start of the step's
    /// business process.
    /// </summary>
    internal abstract class BusinessProcessWorkWithWA : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.BusinessProcessWorkWithWA");
        private static readonly Dictionary<string, NetworkCredential> _signIns = new Dictionary<string, NetworkCredential>(StringComparer.OrdinalIgnoreCase);
        private const string ServicePath = "/app_services/ConnectorIntegrationService.asmx";

        protected BusinessProcessWorkWithWA(LFCStepDef stepDef)
        {
            foreach (LFCAttributeDef attribute in stepDef.Attributes)
            {
                if (attribute.Name == BuiltInConstant.WebAccessUrl)
                    WAUrl = attribute.Value;
                else if (attribute.Name == BuiltInConstant.LFRepository)
                    Repository = attribute.Value;
                else if (attribute.Name == BuiltInConstant.WindowsAuth)
                    WindowsAuth = Convert.ToBoolean(attribute.Value);
                else if (attribute.Name == BuiltInConstant.TimeOut)
                    RequestTimeout = Convert.ToInt32(attribute.Value);
                else if (attribute.Name == BuiltInConstant.BusinessProcessName)
                    BusinessProcessName = attribute.Value;
            }
        }

        public string WAUrl { get; private set; }

        public string Repository { get; private set; }

        public bool WindowsAuth { get; private set; }

        public int RequestTimeout { get; private set; }

        public string BusinessProcessName { get; private set; }

        public abstract string WorkName { get; }

        public abstract bool Execute(FlowContext context);

        /// <summary>
        /// Signs in with the credentials kept for this server, else asks for them until the
        /// sign-in succeeds (true) or the user cancels (false). Windows sign-in is not prompted
        /// for: its refusal throws 20078.
        /// </summary>
        public bool TryGetSession(FlowContext context, out WebAccessClientLib session)
        {
            if (string.IsNullOrEmpty(WAUrl))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WAUrlNotConfigured);
            string key = WAUrl + "\\" + Repository;
            NetworkCredential credential;
            lock (_signIns)
                _signIns.TryGetValue(key, out credential);
            bool failed = false;
            while (true)
            {
                if (credential == null && !WindowsAuth && (credential = AskForCredentials(context, failed)) == null)
                {
                    session = null;
                    return false;
                }
                session = new WebAccessClientLib(ServiceUrl, Repository, RequestTimeout > 0 ? RequestTimeout : 2 * 60 * 1000);
                try
                {
                    session.Login(WindowsAuth ? null : credential.UserName, WindowsAuth ? null : credential.Password);
                    if (!WindowsAuth)
                        lock (_signIns)
                            _signIns[key] = credential;
                    return true;
                }
                catch (Exception e) when (e.Message.Contains("9010"))
                {
                    log.Error("sign-in refused", e);
                    session.Dispose();
                    if (WindowsAuth)
                        throw new CALDADORServiceException(CALDADORServiceErrorCode.WebAccessLoginDenied, e);
                    credential = null;
                    failed = true;
                }
            }
        }

        private string ServiceUrl => WAUrl.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase) ? WAUrl : WAUrl.TrimEnd('/') + ServicePath;

        private NetworkCredential AskForCredentials(FlowContext context, bool failed)
        {
            if (context.IsForceTerminated)
                return null;
            return context.InvokeOnUIThread(() =>
            {
                using (LFCLoginPromptDialog dialog = new LFCLoginPromptDialog(Repository, null, failed))
                {
                    if (dialog.ShowDialog(new Win32Window(context.ContextWindow)) != DialogResult.OK)
                        return null;
                    return new NetworkCredential(dialog.UserName, dialog.Password);
                }
            });
        }

        /// <summary>
        /// Starts the step's business process on the entries: 20094 when the user may start no
        /// process of that name; an entry the server reports as failed is logged.
        /// </summary>
        public void StartBusinessProcess(FlowContext context, WebAccessClientLib session, List<int> entryIds)
        {
            if (string.IsNullOrEmpty(BusinessProcessName))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotConfig);
            BPInfo process = session.GetAllBusinessProcessInfo().FirstOrDefault(p => string.Equals(p.name, BusinessProcessName, StringComparison.OrdinalIgnoreCase));
            if (process == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotFound, BusinessProcessName);
            foreach (StartBusinessProcessResult result in session.StartBusinessProcess(entryIds.ToArray(), process.id).Where(r => !r.success))
                log.ErrorFormat("business process not started on {0}: {1}", result.entryId, result.errorMessage);
            context.ShowBalloonNotification(string.Format(entryIds.Count > 1 ? Resources.STR_ACTION_STARTBP_COMPLETE : Resources.STR_ACTION_STARTBP_COMPLETE_SINGLE, entryIds.Count));
        }
    }

    /// <summary>
    /// Sets the template and the step's field values of one entry through the web-access server,
    /// the web twin of AssignFields.
    /// </summary>
    internal class AssignFieldsThroughWA
    {
        public AssignTemplateMode AssignTemplateValueMode { get; set; }

        public bool RemoveFieldsFromTemplate { get; set; }

        public string TemplateName { get; set; }

        public void Run(int entryId, FlowContext context, WebAccessClientLib session, string repository, TokenUtility tokenUtility, LFCStepDef stepDef)
        {
            FieldDefinition[] allFields = session.GetAllFieldDefinitions();
            LocalizedStringWAProvider names = new LocalizedStringWAProvider(session);
            Func<FieldDefinition, FieldValuesInitializer.LFFieldInfo> info = field => new FieldValuesInitializer.LFFieldInfo
            {
                FieldName = field.name,
                LocalizedName = names.GetFieldLocalizedName(field.name),
                Constraint = field.regex,
                ConstraintError = field.regexErrorMsg,
                DefaultValue = field.defaultValue,
                IsMultiValue = field.multiValue,
                IsRequired = field.required,
                Length = field.size,
                Type = field.type
            };
            int templateId = -1;
            TemplateOperation operation = TemplateOperation.KeepTemplate;
            if (AssignTemplateValueMode == AssignTemplateMode.UnassignOriginalTemplate)
                operation = TemplateOperation.RemoveTemplate;
            else if (AssignTemplateValueMode == AssignTemplateMode.AssignNewTemplate && !string.IsNullOrEmpty(TemplateName))
            {
                WATemplateInfo template = session.GetAllTemplates().FirstOrDefault(t => string.Equals(t.name, TemplateName, StringComparison.OrdinalIgnoreCase));
                if (template == null)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.TemplateNotExisted, TemplateName);
                templateId = template.id;
                operation = TemplateOperation.AssignTemplate;
            }

            FieldValuesInitializer initializer = new FieldValuesInitializer();
            initializer.OnRetrieveFieldInfo += fieldName =>
            {
                FieldDefinition field = allFields.FirstOrDefault(f => string.Equals(f.name, fieldName, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.FieldNotExisted, (Exception)null, fieldName);
                return info(field);
            };
            initializer.OnRetrieveTemplateFields += () => templateId <= 0 ? new List<FieldValuesInitializer.LFFieldInfo>()
                : session.GetTemplateDefinition(templateId).fields.Select(info).ToList();
            var values = initializer.Run(context, tokenUtility, stepDef, null, new Dictionary<string, int>(), true);
            WAFieldValueUpdate[] updates = values.Select(v => new WAFieldValueUpdate
            {
                fieldName = v.Key,
                fieldValue = v.Value is Array array ? array.Cast<object>().ToArray() : new[] { v.Value }
            }).ToArray();
            session.ApplyTemplateAndFieldChanges(new[] { entryId }, operation, templateId, updates);
        }
    }
}
