/*
 * Assigns a template and field values to the documents currently open in the client. Execute loads
 * the open documents and asks for confirmation. For each document it borrows the client's
 * connection, runs an AssignFields built from the step settings, refreshes the window on success
 * and records the document for workflow. Failures are collected in an error dialog that also
 * decides the closing report, and processed documents go to the business process when one is
 * named. AssignFields does the per-entry work: it reads the old fields, follows shortcuts, picks
 * the template by mode, builds new values and saves them.
 */
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using System;
using System.Collections.Generic;
using System.Windows;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Only the template name, the field-removal flag and the assign mode are read from the step;
    /// everything else is per run.
    /// </summary>
    class AssignTemplateFieldsCurrentDoc : BusinessProcessSharedSessionWork, IWork
    {
        #region fileds
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.AssignTemplateFieldsCurrentDoc");
        private LFCStepDef _stepDef;
        private FlowContext _context;
        /// <summary>
        /// Created on the first failure. Once it exists, the final report becomes the error
        /// summary, and its IsCancel flag ends the loop.
        /// </summary>
        private AssigningFieldsErrorDialog _errorDlg;
        #endregion

        #region properties

        public AssignTemplateFieldsCurrentDoc(LFCStepDef stepDef) : base(stepDef)
        {
            _stepDef = stepDef;
            // Matching is by exact attribute name and the last duplicate wins. Text that is not a
            // boolean or an integer makes the Convert calls throw.
            foreach (LFCAttributeDef attrib in stepDef.Attributes)
            {
                if (attrib.Name == BuiltInConstant.AssignTemplateMode)
                    AssignTemplateValue = (AssignTemplateMode)Convert.ToInt32(attrib.Value);
                else if (attrib.Name == BuiltInConstant.RemoveOldFields)
                    RemoveOldFields = Convert.ToBoolean(attrib.Value);
                else if (attrib.Name == BuiltInConstant.NewTemplate)
                    NewTemplate = attrib.Value;
            }
            _errorDlg = null;
        }
        public string WorkName
        {
            get
            {
                return Properties.Resources.STR_ASSIGN_OPEN_DOC_FIELDS;
            }
        }
        public string NewTemplate { get; private set; }
        public bool RemoveOldFields { get; private set; }
        public AssignTemplateMode AssignTemplateValue { get; private set; }
        #endregion

        #region implementations

        /// <summary>
        /// Returns true when it finishes, finds no document or the user declines. Only a forced
        /// termination or an error outside the per-document try escapes as an exception.
        /// </summary>
        public bool Execute(FlowContext context)
        {
            log.Info("start");
            _context = context;

            List<CurrentlyOpenDocument> currentOpenDocuments = LoadCurrentlyOpenDocuments();

            // if more than one doc is opened, ask if all opened docs should be processed.
            bool bAssignAllOpenedDoc = false;
            // With several documents open, one Yes covers them all, and No ends the run with
            // nothing changed.
            if (currentOpenDocuments.Count > 1)
            {
                bAssignAllOpenedDoc = context.InvokeOnUIThread(() =>
                {
                    return MessageBoxUtil.ShowYesOrNo(context.ContextWindow, String.Format(Properties.Resources.STR_ASSIGN_FIELDS_MULTIPLE_DOCS, currentOpenDocuments.Count));
                }, false);

                if (!bAssignAllOpenedDoc)
                {
                    log.Info("User cancel to assign to all opened document.");
                    return true;
                }
            }
            else if (currentOpenDocuments.Count == 0)
            {
                context.InvokeOnUIThread(() =>
                {
                    MessageBoxUtil.ShowInformation(context.ContextWindow, Properties.Resources.STR_ASSIGN_FIELD_NO_OPEN_DOC);
                });
                log.Info("No document is currently opened.");
                return true;
            }

            // numCurrent counts every processed document, failed or not, and feeds the progress
            // title, for example 2 of 5.
            int totalNum = currentOpenDocuments.Count;
            int numCurrent = 0;
            int numFailed = 0;  // number of operation failed
            List<CurrentlyOpenDocument> ListEntryIds = new List<CurrentlyOpenDocument>();
            foreach (CurrentlyOpenDocument openDoc in currentOpenDocuments)
            {
                bool bFocus = true;
                if (context.IsForceTerminated)
                {
                    throw new LFCServiceException((int)ServiceError.CAT_SERVICE_ABORTED);
                }
                if (_errorDlg != null && _errorDlg.IsCancel)
                {
                    log.Info("User cancel the operation.");
                    return true;
                }

                // bAssignAllOpenedDoc can be false here only when exactly one document is open,
                // because a No to the multi-document question has already returned. That single
                // document gets its own prompt after its window is brought forward.
                if (!bAssignAllOpenedDoc)
                {
                    // ask for each document.
                    bool bFocusDoc = context.InvokeOnUIThread(() =>
                    {
                        // focus window first.
                        FocusWindow(openDoc.WindowHandle);
                        return MessageBoxUtil.ShowYesOrNo(openDoc.WindowHandle, String.Format(Properties.Resources.STR_ASSIGN_FIELDS_THE_DOC, openDoc.DocumentName));
                    }, false);

                    if (!bFocusDoc)
                    {
                        log.Info("User cancel the operation and do not want to continue.");
                        return true;
                    }
                }

                // A new AssignFields per document keeps the change Run makes to
                // RemoveFieldsFromTemplate from carrying over to the next document.
                AssignFields assign = new AssignFields();
                assign.TemplateName = NewTemplate;
                assign.GetOldFields = true;
                assign.RemoveFieldsFromTemplate = RemoveOldFields;
                assign.AssignTemplateValueMode = AssignTemplateValue;

                TokenUtility tokenUtility = new TokenUtility(context, false);

                // The session shares the connection the client already holds for this document and
                // is disposed after the entry. A failure opening it or the entry lies outside the
                // try below and ends Execute with that exception.
                using (Session session = ShareConnection(openDoc.ConnectionId))
                {
                    using (EntryInfo entry = Entry.GetEntryInfo(openDoc.DocumentId, session))
                    {
                        try
                        {
                            assign.Run(entry, context, session, tokenUtility, _stepDef);
                        }
                        catch (Exception e)
                        {
                            // A failed document is not refreshed, and users without LFAdmin see -1
                            // in place of the entry id.
                            bFocus = false;
                            numFailed++;
                            int id = session.HasAllFeatureRights(FeatureRights.LFAdmin) ? entry.Id : -1;
                            ShowProgressErrorMessage(openDoc.DocumentName, e, id);
                        }
                    }
                }

                // refresh the doc
                if (bFocus)
                {
                    context.InvokeOnUIThread(() =>
                    {
                        RefreshWindow(openDoc.WindowHandle);
                    });
                }

                numCurrent++;
                if (_errorDlg != null)
                {
                    _errorDlg.SetTitle(numCurrent, totalNum);
                }
                // Every processed document, including failed ones, is registered with its own
                // repository and server and added to the business process list.
                context.AddWorkflowStartingEntry(new LFC.Workflow.ClientLib.WfInstanceEntryData()
                {
                    Id = openDoc.DocumentId,
                    Repository = openDoc.RepoName,
                    Server = openDoc.ServerName
                });
                ListEntryIds.Add(openDoc);
            }

            if (_errorDlg == null)
            {
                // totalNum is the document count: 2 or more picks the plural message, 1 the single
                // one.
                if (totalNum > 1)
                {
                    _context.InvokeOnUIThread(() =>
                    {
                        ShowInformationMessage(string.Format(Properties.Resources.STR_ACTION_ASSIGNFIELDS_COMPLETE, totalNum));
                    });
                }
                else
                {
                    _context.InvokeOnUIThread(() =>
                    {
                        ShowInformationMessage(String.Format(Properties.Resources.STR_ACTION_ASSIGNFIELDS_COMPLETE_SINGLE, totalNum));
                    });
                }
            }
            else
            {
                // The summary call carries numFailed in the id slot with no file or exception, and
                // OnComplete then receives the total.
                ShowProgressErrorMessage(null, null, numFailed);
                _errorDlg.OnComplete(totalNum);
            }

            // start business process
            if (!String.IsNullOrEmpty(_bpName))
            {
                // Receives the document objects themselves rather than bare ids.
                StartBusinessProcess(context, ListEntryIds);
            }
            log.Info("end");
            return true;
        }

        private void ShowProgressErrorMessage(string filename, Exception e, int id)
        {
            if (_errorDlg == null)
            {
                _errorDlg = new AssigningFieldsErrorDialog(_context);
                _errorDlg.OnInitialize();
            }

            _errorDlg.OnErrorOccur(new ErrorReportArgs(filename, e, id));
        }

        private void ShowInformationMessage(string information)
        {
            // Brings the owner window to the foreground before showing the message on it.
            WindowManageUtil.ForceForegroundWindow(_context.ContextWindow);
            MessageBoxUtil.ShowInformation(_context.ContextWindow, information);
        }

        #endregion
    }

    /// <summary>
    /// Holds the assign settings for one run. Construct it, set its properties, then call Run with
    /// an open entry and session.
    /// </summary>
    class AssignFields
    {
        #region properties
        public AssignTemplateMode AssignTemplateValueMode
        {
            get;
            set;
        }

        public string TemplateName
        {
            get;
            set;
        }

        public bool GetOldFields
        {
            get;
            set;
        }
        public bool RemoveFieldsFromTemplate
        {
            get;
            set;
        }
        #endregion

        #region methods
        /// <summary>
        /// Returns the entry's current values. When asked, it drops any value whose field belongs
        /// to the entry's current template: template fields A and B with values on A, B and C leave
        /// only C. An entry without a template keeps all its values.
        /// </summary>
        private FieldValueCollection GetFieldValues(EntryInfo entry, bool removeFieldsFromTemplate, Session session = null)
        {
            var fieldValues = entry.GetFieldValues();
            if (removeFieldsFromTemplate)
            {
                string templateName = fieldValues.TemplateName;
                if (!String.IsNullOrEmpty(templateName))
                {
                    TemplateInfo templateInfo = Template.GetInfo(templateName, session);
                    foreach (FieldInfo fi in templateInfo.Fields)
                    {
                        if (fieldValues.ContainsField(fi.Name))
                        {
                            fieldValues.Remove(fi.Name);
                        }
                    }
                }
            }

            return fieldValues;

        }

        /// <summary>
        /// Builds the values to write by running FieldValuesInitializer with two callbacks that
        /// look up field and template definitions in this session.
        /// </summary>
        private FieldValueCollection ConstructFieldValues(FlowContext context, Session session, TokenUtility tokenUtility, LFCStepDef workerDef, FieldValueCollection fieldValues, string template, Dictionary<string, int> groupsInTemplate)
        {
            log.Info("construct field values");
            var fieldValuesInit = new FieldValuesInitializer();
            // Called with a field name. A repository error saying the field does not exist becomes
            // CAT_INVALID_FIELD_NAME carrying that name; any other repository error is rethrown
            // unchanged.
            fieldValuesInit.OnRetrieveFieldInfo += fieldName =>
            {
                try
                {
                    FieldInfo fi = Field.GetInfo(fieldName, session);
                    LocalizedStringProvider localizedStringProvider = new LocalizedStringProvider(session);
                    return new FieldValuesInitializer.LFFieldInfo
                    {
                        FieldName = fieldName,
                        LocalizedName = localizedStringProvider.GetFieldLocalizedName(fieldName),
                        Constraint = fi.Constraint,
                        ConstraintError = fi.ConstraintError,
                        DefaultValue = fi.DefaultValue,
                        IsMultiValue = fi.IsMultiValue,
                        IsRequired = fi.IsRequired,
                        Length = fi.Length,
                        Type = (int)fi.FieldType
                    };
                }
                catch (ObnevioRepositoryException obnevio)
                {
                    if (obnevio.ErrorCode == (int)ServiceError.RA_FIELD_NAME_DOESNOT_EXIST)
                        throw new LFCServiceException((int)ServiceError.CAT_INVALID_FIELD_NAME, obnevio, fieldName);
                    throw;
                }
            };
            // An empty template yields an empty list of template fields.
            fieldValuesInit.OnRetrieveTemplateFields += () =>
            {
                if (String.IsNullOrEmpty(template))
                {
                    return new List<FieldValuesInitializer.LFFieldInfo>();
                }
                else
                {
                    var fieldsInfo = new List<FieldValuesInitializer.LFFieldInfo>();
                    try
                    {
                        TemplateInfo templateInfo = Template.GetInfo(template, session);
                        LocalizedStringProvider localizedStringProvider = new LocalizedStringProvider(session);
                        foreach (FieldInfo fi in templateInfo.Fields)
                        {
                            fieldsInfo.Add(new FieldValuesInitializer.LFFieldInfo
                            {
                                FieldName = fi.Name,
                                LocalizedName = localizedStringProvider.GetFieldLocalizedName(fi.Name),
                                Constraint = fi.Constraint,
                                ConstraintError = fi.ConstraintError,
                                DefaultValue = fi.DefaultValue,
                                IsMultiValue = fi.IsMultiValue,
                                IsRequired = fi.IsRequired,
                                Length = fi.Length,
                                Type = (int)fi.FieldType
                            });
                        }
                    }
                    catch (ObnevioRepositoryException lfe)
                    {
                        // Only a missing template is turned into CAT_TEMPLATE_DOESNOT_EXIST. Any
                        // other repository error code falls through, and the fields gathered so
                        // far are returned.
                        if (lfe.ErrorCode == (int)ServiceError.RA_TEMPLATE_DOESNOT_EXIST)
                        {
                            throw new LFCServiceException((int)ServiceError.CAT_TEMPLATE_DOESNOT_EXIST, lfe, template);
                        }
                    }

                    return fieldsInfo;
                }
            };

            var fieldValueCollection = fieldValuesInit.Run(context, tokenUtility, workerDef, fieldValues, groupsInTemplate, false);
            log.InfoFormat("there are {0} field values", fieldValueCollection.Count);
            return fieldValueCollection;
        }

        /// <summary>
        /// AssignNewTemplate gives the configured name and KeepOriginalTemplate the entry's current
        /// one. Any other mode, such as UnassignOriginalTemplate, gives an empty string, so no
        /// template fields or groups are used.
        /// </summary>
        private string GetTemplate(string templateName, string existingTemplate, Session session)
        {
            string template = "";
            if (AssignTemplateValueMode == AssignTemplateMode.AssignNewTemplate)
            {
                template = templateName;
            }
            else if (AssignTemplateValueMode == AssignTemplateMode.KeepOriginalTemplate)
            {
                template = existingTemplate;
            }
            return template;
        }

        /// <summary>
        /// Maps each template field whose group id is above zero to that id, with case-insensitive
        /// field names; an empty template gives an empty map.
        /// </summary>
        private Dictionary<string, int> GetGroupsInTemplate(string template, Session session)
        {
            Dictionary<string, int> groupsInTemplate = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            if (!string.IsNullOrEmpty(template))
            {
                var templateInfo = Template.GetInfo(template, session);
                foreach (FieldInfo fi in templateInfo.Fields)
                {
                    int groupId = templateInfo.GetFieldGroupId(fi.Name);
                    if (groupId > 0)
                    {
                        groupsInTemplate[fi.Name] = groupId;
                    }
                }
            }

            return groupsInTemplate;
        }

        /// <summary>
        /// Does nothing for a null entry.
        /// </summary>
        private void SetFields(EntryInfo entry, FieldValueCollection fieldValues, string templateName = null, AssignTemplateMode assignTemplateValue = AssignTemplateMode.AssignNewTemplate)
        {
            if (entry == null) return;

            // Unassign removes the template and Keep leaves it in place; both then write values
            // only. In other modes, a null template name also writes values only, while a name
            // sets that template together with the values.
            if (assignTemplateValue == AssignTemplateMode.UnassignOriginalTemplate)
            {
                entry.RemoveTemplate();
                templateName = null;
            }

            if (assignTemplateValue == AssignTemplateMode.KeepOriginalTemplate)
                templateName = null;

            // Takes a shared-exclusive lock only when the entry is not already locked; this
            // happens before any write and the final Save.
            if (!entry.IsLocked)
                entry.LockWithCheck(LockType.SharedExclusive, default);

            if (templateName == null)
                entry.SetFieldValues(fieldValues);
            else
                entry.SetTemplate(templateName, fieldValues, false);

            entry.Save();
        }

        public void Run(EntryInfo entry, FlowContext context, Session session, TokenUtility tokenUtility, LFCStepDef workerDef)
        {
            // The change stays on the instance, so later Run calls on the same object also keep
            // the old template fields.
            if (AssignTemplateValueMode == AssignTemplateMode.KeepOriginalTemplate)
            {
                // if keep the original template, make sure the original fields are preserved.
                RemoveFieldsFromTemplate = false;
            }

            FieldValueCollection oldFields = null;
            // Old values are read from the entry passed in, which for a shortcut is the shortcut
            // itself, before it is replaced by its target below.
            if (GetOldFields)
                oldFields = GetFieldValues(entry, RemoveFieldsFromTemplate, session);

            EntryInfo targetEntry = null;
            if (entry.EntryType == EntryType.Shortcut)
            {
                ShortcutInfo shortcutInfo = entry as ShortcutInfo;
                int entryID = shortcutInfo.TargetId;
                // From here on, entry refers to the target, so the template, the groups and the
                // write all apply to it; the caller's entry object is not changed.
                entry = targetEntry = Entry.GetEntryInfo(entryID, session);
            }
            // targetEntry is null unless a shortcut was followed, and a using block on null does
            // nothing, so only the entry opened here is disposed.
            using (targetEntry)
            {
                var template = GetTemplate(TemplateName, entry.TemplateName, session);
                var groupsInTemplate = GetGroupsInTemplate(template, session);

                var fieldValueCollection = ConstructFieldValues(context, session, tokenUtility, workerDef, oldFields, template, groupsInTemplate);

                SetFields(entry, fieldValueCollection, TemplateName, AssignTemplateValueMode);
            }
        }

        /// <summary>
        /// Defaults: no template name, old fields not read, nothing removed, and mode
        /// AssignNewTemplate.
        /// </summary>
        public AssignFields()
        {
            TemplateName = null;
            GetOldFields = false;
            RemoveFieldsFromTemplate = false;
            AssignTemplateValueMode = AssignTemplateMode.AssignNewTemplate;
        }
        #endregion

        #region fields
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.AssignFields");
        #endregion
    }


    /// <summary>
    /// Plain holder pairing a field name with its values and an AssignFieldValueMode.
    /// </summary>
    class LFMetadataMapping
    {
        public string FieldName { get; set; }
        public List<string> FieldValue { get; set; }
        public AssignFieldValueMode AssignFieldValueMode { get; set; }
    }
}
