/*
 * Base for the steps that work on entries through the web-access server. The constructor reads the
 * server address, repository, Windows sign-in flag, time-out and business process name from the
 * step's attributes. TryGetSession passes them to the static TrySignIn, which first tries
 * AutoSignIn and then falls back to prompting for credentials on the UI thread. Credentials are
 * kept in a static table keyed by service URL and repository, so every instance in the process
 * reuses them. AssignFieldsThroughWA fetches field and template definitions, builds the values
 * with FieldValuesInitializer, and sends them to the server in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Interop;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Base of the works that reach the repository through the web-access server: its address,
    /// repository and time-out from the step, the sign-in (Windows, or a prompted user name and
    /// password kept for the same server and repository while the program runs, shared with the
    /// background web-access searches) and the start of the step's business process.
    /// </summary>
    internal abstract class BusinessProcessWorkWithWA : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.BusinessProcessWorkWithWA");
        /// <summary>
        /// Keyed by SignInKey with a case-insensitive comparer, so server and repository names that
        /// differ only in case share one entry. Every access in this class takes a lock on the
        /// table.
        /// </summary>
        private static readonly Dictionary<string, NetworkCredential> _signIns = new Dictionary<string, NetworkCredential>(StringComparer.OrdinalIgnoreCase);

        protected BusinessProcessWorkWithWA(LFCStepDef stepDef)
        {
            // Attributes with other names are ignored, and a later duplicate overwrites an earlier
            // one. Convert.ToBoolean and Convert.ToInt32 throw a FormatException on text that is
            // not a boolean or an integer.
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

        /// <summary>
        /// Stays 0 when the step has no TimeOut attribute; TryGetSession then uses its default.
        /// </summary>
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
            // A time-out of zero or less becomes 2 * 60 * 1000 = 120000 ms; for example, TimeOut
            // "0" gives a two-minute time-out.
            return TrySignIn(context, WAUrl, Repository, WindowsAuth, RequestTimeout > 0 ? RequestTimeout : 2 * 60 * 1000, out session);
        }

        /// <summary>
        /// The one web-access sign-in of the works and the background searches: with the Windows
        /// account or the credentials kept for the server and repository, else (20079) asked for
        /// with the web-access sign-in dialog.
        /// </summary>
        internal static bool TrySignIn(FlowContext context, string waUrl, string repository, bool windowsAuth, int timeout, out WebAccessClientLib session)
        {
            // The first try never prompts. A missing kept credential throws BadCredential, which
            // leads to the prompt. A refused kept credential (message containing 9010) also leads
            // to the prompt, but only without Windows sign-in. Any other exception, including
            // LoginDenied, goes to the caller.
            try
            {
                session = AutoSignIn(waUrl, repository, windowsAuth, timeout);
                return true;
            }
            catch (CALDADORServiceException e) when (e.ErrorCode == CALDADORServiceErrorCode.WebAccessBadCredential)
            {
                log.Info("web-access sign-in needs credentials");
            }
            catch (Exception e) when (!windowsAuth && e.Message.Contains("9010"))
            {
                log.Error("kept web-access credentials refused", e);
            }
            // The first prompt shows no retry notice; every prompt after a refusal does.
            bool failed = false;
            // Checked before each prompt, so a force-terminated flow stops asking.
            while (!context.IsForceTerminated)
            {
                // The dialog must run on the UI thread. A null result means the user cancelled.
                NetworkCredential credential = context.InvokeOnUIThread(() => AskForCredentials(context, repository, failed));
                if (credential == null)
                    break;
                // The credential is stored before the attempt because AutoSignIn reads it only
                // from this table.
                lock (_signIns)
                    _signIns[SignInKey(waUrl, repository)] = credential;
                try
                {
                    // Passes false for Windows sign-in: this loop is reached only without it,
                    // because the two catches above let a Windows-mode failure through.
                    session = AutoSignIn(waUrl, repository, false, timeout);
                    return true;
                }
                catch (Exception e) when (e.Message.Contains("9010"))
                {
                    // The refusal is only logged; the loop then prompts again with the retry
                    // notice.
                    log.Error("sign-in refused", e);
                    failed = true;
                }
            }
            // After a cancel or termination, the last prompted credential is dropped, so the next
            // sign-in asks again instead of reusing it.
            lock (_signIns)
                _signIns.Remove(SignInKey(waUrl, repository));
            session = null;
            return false;
        }

        /// <summary>
        /// Signs in without asking: 20079 when the credentials are not known yet.
        /// </summary>
        internal static WebAccessClientLib AutoSignIn(string waUrl, string repository, bool windowsAuth, int timeout)
        {
            // Checked before the Windows-mode branch, so a missing address fails in both modes.
            if (string.IsNullOrEmpty(waUrl))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.WAUrlNotConfigured);
            NetworkCredential credential = null;
            if (!windowsAuth)
            {
                lock (_signIns)
                    _signIns.TryGetValue(SignInKey(waUrl, repository), out credential);
                if (credential == null)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.WebAccessBadCredential);
            }
            // The same GetServiceUrl form is used in SignInKey, so the kept credential matches the
            // address that is actually called.
            WebAccessClientLib session = new WebAccessClientLib(WAUrlUtil.GetServiceUrl(waUrl), repository, timeout);
            try
            {
                // Windows sign-in passes null for both the user name and the password.
                session.Login(windowsAuth ? null : credential.UserName, windowsAuth ? null : credential.Password);
                return session;
            }
            catch (Exception e)
            {
                // The client is disposed on any failure, so a caller never gets a session whose
                // login failed. In Windows mode, a 9010 refusal becomes LoginDenied wrapping the
                // original exception; everything else is rethrown unchanged.
                session.Dispose();
                if (windowsAuth && e.Message.Contains("9010"))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.WebAccessLoginDenied, e);
                throw;
            }
        }

        /// <summary>
        /// For example, service URL "S" and repository "R" give the key "S\R".
        /// </summary>
        private static string SignInKey(string waUrl, string repository) => WAUrlUtil.GetServiceUrl(waUrl) + "\\" + repository;

        /// <summary>
        /// After a refused sign-in the user is told so first.
        /// </summary>
        private static NetworkCredential AskForCredentials(FlowContext context, string repository, bool failed)
        {
            // The notice comes before the dialog and is owned by the same context window.
            if (failed)
                MessageBoxUtil.ShowInformation(context.ContextWindow, LFCDialogRes.Error_Login_Retry);
            CALDADORLoginDialogWPF dialog = new CALDADORLoginDialogWPF(new CALDADORLoginDialogWPFViewModel(repository));
            // The owner is set through the window handle, which keeps the WPF dialog above the
            // flow's window.
            new WindowInteropHelper(dialog).Owner = context.ContextWindow;
            // ShowDialog returns a nullable bool; both false and null count as a cancel.
            if (dialog.ShowDialog() != true)
                return null;
            return new NetworkCredential(dialog.Model.User, dialog.Model.Password);
        }

        /// <summary>
        /// Starts the step's business process on the entries: 20094 when the user may start no
        /// process of that name; an entry the server reports as failed is logged.
        /// </summary>
        public void StartBusinessProcess(FlowContext context, WebAccessClientLib session, List<int> entryIds)
        {
            // Checked before any server call.
            if (string.IsNullOrEmpty(BusinessProcessName))
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotConfig);
            // The first process whose name matches, ignoring case, is used.
            BPInfo process = session.GetAllBusinessProcessInfo().FirstOrDefault(p => string.Equals(p.name, BusinessProcessName, StringComparison.OrdinalIgnoreCase));
            if (process == null)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.BusinessProcessNotFound, BusinessProcessName);
            // Only failed results are logged, and they do not throw, so the balloon below still
            // appears after partial failures.
            foreach (StartBusinessProcessResult result in session.StartBusinessProcess(entryIds.ToArray(), process.id).Where(r => !r.success))
                log.ErrorFormat("business process not started on {0}: {1}", result.entryId, result.errorMessage);
            // One entry selects the singular text; any other count, including 0, selects the
            // plural text with the count filled in.
            context.ShowBalloonNotification(string.Format(entryIds.Count > 1 ? Resources.STR_ACTION_STARTBP_COMPLETE : Resources.STR_ACTION_STARTBP_COMPLETE_SINGLE, entryIds.Count));
        }
    }

    /// <summary>
    /// Sets the template and the step's field values of one entry through the web-access server,
    /// the web twin of AssignFields.
    /// </summary>
    internal class AssignFieldsThroughWA
    {
        /// <summary>
        /// Selects the template operation in Run: UnassignOriginalTemplate removes the template,
        /// AssignNewTemplate with a name assigns it, and every other case keeps it.
        /// </summary>
        public AssignTemplateMode AssignTemplateValueMode { get; set; }

        public bool RemoveFieldsFromTemplate { get; set; }

        public string TemplateName { get; set; }

        public void Run(int entryId, FlowContext context, WebAccessClientLib session, string repository, TokenUtility tokenUtility, LFCStepDef stepDef)
        {
            // Fetched once per run; each field lookup below is a linear, case-insensitive search
            // of this array.
            FieldDefinition[] allFields = session.GetAllFieldDefinitions();
            LocalizedStringWAProvider names = new LocalizedStringWAProvider(session);
            // Converts a server field definition into the initializer's field description, with
            // the localized name taken from the server.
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
            // -1 means no template. AssignNewTemplate with an empty TemplateName falls through and
            // keeps the current template.
            int templateId = -1;
            TemplateOperation operation = TemplateOperation.KeepTemplate;
            if (AssignTemplateValueMode == AssignTemplateMode.UnassignOriginalTemplate)
                operation = TemplateOperation.RemoveTemplate;
            else if (AssignTemplateValueMode == AssignTemplateMode.AssignNewTemplate && !string.IsNullOrEmpty(TemplateName))
            {
                // Matched by name ignoring case; a name the server does not know throws
                // TemplateNotExisted.
                WATemplateInfo template = session.GetAllTemplates().FirstOrDefault(t => string.Equals(t.name, TemplateName, StringComparison.OrdinalIgnoreCase));
                if (template == null)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.TemplateNotExisted, TemplateName);
                templateId = template.id;
                operation = TemplateOperation.AssignTemplate;
            }

            FieldValuesInitializer initializer = new FieldValuesInitializer();
            // A field of the step that the server does not define throws FieldNotExisted, which
            // stops the run before anything is sent.
            initializer.OnRetrieveFieldInfo += fieldName =>
            {
                FieldDefinition field = allFields.FirstOrDefault(f => string.Equals(f.name, fieldName, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.FieldNotExisted, (Exception)null, fieldName);
                return info(field);
            };
            // Template fields are fetched only for a newly assigned template; keeping or removing
            // a template yields an empty list.
            initializer.OnRetrieveTemplateFields += () => templateId <= 0 ? new List<FieldValuesInitializer.LFFieldInfo>()
                : session.GetTemplateDefinition(templateId).fields.Select(info).ToList();
            var values = initializer.Run(context, tokenUtility, stepDef, null, new Dictionary<string, int>(), true);
            // An array value is spread into an object array, and any other value is wrapped in a
            // one-element array. For example, string[] {"a","b"} becomes {"a","b"}, and "x"
            // becomes {"x"}; a string is not an Array, so it is wrapped.
            WAFieldValueUpdate[] updates = values.Select(v => new WAFieldValueUpdate
            {
                fieldName = v.Key,
                fieldValue = v.Value is Array array ? array.Cast<object>().ToArray() : new[] { v.Value }
            }).ToArray();
            // The template operation and all field updates go to this one entry in a single server
            // call.
            session.ApplyTemplateAndFieldChanges(new[] { entryId }, operation, templateId, updates);
        }
    }
}
