/*
 * Backs the wizard step where a business process (workflow) is chosen and its parameters are
 * mapped to values. Workflows come from the business process provider. Choosing one in
 * SelectedWorkflow refreshes the stored name and then the parameter list. That list is cached per
 * repository and name, so the same collection instance, with any edits to its items, comes back
 * when the workflow is reselected. InitializeFromStep reads a saved step, adds a placeholder
 * workflow by name and merges the saved parameter values. A later LoadBusinessProcesses keeps that
 * placeholder only if the repository has no workflow of that name, and reselects by name.
 * ToLFCStep writes the selection and mappings back in the layout InitializeFromStep reads, and
 * validation is exposed through IDataErrorInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Token;
using Obnevio.Connector.Service;
using Obnevio.Connector.Wpf;
using Obnevio.Connector.Commands;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Models;
using System.Collections.ObjectModel;

namespace Obnevio.Connector.Wizard.Model
{
    internal class BusinessProcessModel : LFCNotifyPropertyChangedBase, IInitializeFromStep, IDataErrorInfo
    {
        /// <summary>
        /// Shared empty list that Tokens returns when no provider was given, so every such caller
        /// gets the same instance.
        /// </summary>
        private static readonly List<LFCTokenItem> EmptyTokens = 
            new List<LFCTokenItem>(0);

        #region Constructors
        public BusinessProcessModel(ITokenProvider tokenProvider, IBusinessProcessProvider bpProvider)
        {
            _tokenProvider = tokenProvider;
            _bpProvider = bpProvider;
            // These are static properties, so every mapping and value model uses the provider of
            // the most recently constructed BusinessProcessModel.
            WfParameterMappingModel.TokenProvider = tokenProvider;
            WfParameterValueModel.TokenProvider = tokenProvider;
            _allWorkflows = new ObservableCollection<WfWorkflowInformation>();
            // Keyed by GenerateCacheKey, so each workflow's parameter collection is built once and
            // the same instance is handed back when that workflow is selected again.
            _parameterCache = new Dictionary<string, ObservableCollection<WfParameterMappingModel>>();
            _parameterMappings = new ObservableCollection<WfParameterMappingModel>();
        }
        #endregion

        #region Public and Private Properties/Members

        #region IBusinessProcessModel Members
        public string PageName
        {
            get { return Resources.Step_BpConfig_Name; }
        }

        public string PageDescription
        {
            get { return Resources.Step_BpConfig_Description; }
        }

        public ObservableCollection<WfWorkflowInformation> AllWorkflows
        {
            get { return _allWorkflows; }
        }

        public bool ShowEmptyWorkflowList
        {
            get { return _showEmptyBpList; }
            private set
            {
                if (value == _showEmptyBpList)
                {
                    return;
                }

                _showEmptyBpList = value;
                OnPropertyChanged("ShowEmptyWorkflowList");
            }
        }

        public string EmptyListTips
        {
            get { return _emptyListTips; }
            private set
            {
                if (value == _emptyListTips)
                {
                    return;
                }

                _emptyListTips = value;
                OnPropertyChanged("EmptyListTips");
            }
        }

        public WfWorkflowInformation SelectedWorkflow
        {

            get { return _selectedWorkflow; }
            set
            {
                // This is a reference comparison, so picking a different object with the same name
                // still reloads the parameters.
                if (value == _selectedWorkflow)
                {
                    return;
                }

                _selectedWorkflow = value;
                OnPropertyChanged("SelectedWorkflow");
                // Must run before LoadParameters, which looks up both the cache and the provider
                // dictionary by _businessProcessName.
                UpdateBusinessProcessId();
                LoadParameters();
                OnPropertyChanged("ShowPreviewButton");
                // After LoadParameters the property points to a new or cached collection instance,
                // so bindings have to be told to re-read it.
                OnPropertyChanged("ParameterMappings");
                OnPropertyChanged("HasParameters");
            }
        }

        public bool ShowStartingEntryOrigin => false;

        public StartingEntrySource StartingEntryOrigin { get; set; }

        public bool ShowPreviewButton
        {
            // Preview is offered only for a selection with a non-empty PreviewUrl; the command's
            // can-execute and execute paths use the same rule.
            get { return (_selectedWorkflow != null) && !string.IsNullOrEmpty(_selectedWorkflow.PreviewUrl); }
        }

        public ICommand PreviewCommand
        {
            get
            {
                if (_previewCommand == null)
                {
                    // Created once on first access; both delegates defer to ShowPreviewButton.
                    _previewCommand = new WizardCommand(() => PreviewBusinessProcess(), () => CanPreviewBusinessProcess());
                }

                return _previewCommand;
            }
        }

        public ObservableCollection<WfParameterMappingModel> ParameterMappings { get { return _parameterMappings; } }

        public bool HasParameters
        {
            get { return _parameterMappings != null && _parameterMappings.Count > 0; }
        }

        public WfParameterMappingModel SelectedParameter
        {
            get
            {
                return _selectedParameter;
            }
            set
            {
                if (value == _selectedParameter)
                {
                    return;
                }

                _selectedParameter = value;
                OnPropertyChanged("SelectedParameter");
            }
        }
        #endregion

        #endregion

        #region Public and Private Members

        #region IBusinessProcessModel Members
        public ICollection<LFCTokenItem> Tokens
        {
            get
            {
                if (_tokenProvider == null)
                    return EmptyTokens;
                return _tokenProvider.GetTokens();
            }
        }

        public LFCStepDef[] AssociatedSteps { get; set; }

        public string Error
        {
            // No whole-object error is ever reported; only per-property errors come from the
            // indexer.
            get { return null; }
        }
        
        public string this[string columnName]
        {
            get
            {
                return Validation(columnName);
            }
        }

        #endregion 
        #endregion
                

        /// <summary>
        /// Only the SelectedWorkflow property is checked. A missing selection gives ERR20095. Once
        /// the provider has reported a successful load, a selection whose Id is zero or negative
        /// gives ERR20094 with its name. Every other column is valid.
        /// </summary>
        private string Validation(string columnName)
        {
            if (columnName == "SelectedWorkflow")
            {
                if (_selectedWorkflow == null)
                {
                    return Resources.ERR20095;
                }

                if (_businessProcessLoaded && _selectedWorkflow.Id <= 0)
                {
                    return string.Format(Resources.ERR20094, _selectedWorkflow.Name);
                }
            }

            return null;
        }
        #region Public and Private Methods

        #region IBusinessProcessModel Members

        /// <summary>
        /// Refills AllWorkflows from the provider and keeps a profile-loaded workflow if no
        /// repository workflow has its name. It then reselects the previous workflow by
        /// case-insensitive name, falling back to the first entry. With no workflows it clears the
        /// selection and shows a tip that names the repository when one is set.
        /// </summary>
        public void LoadBusinessProcesses()
        {
            // This result gates the Id check in Validation.
            _businessProcessLoaded = _bpProvider.LoadBusinessProcessInfo();
            // The name is captured before Clear so the selection can be restored among the new
            // objects; for example, a previous "Invoice" matches "INVOICE" in the new list.
            string selectedWorkflow = (SelectedWorkflow == null) ? "" : SelectedWorkflow.Name;
            _allWorkflows.Clear();
            foreach (WfWorkflowInformation workflow in _bpProvider.AllBusinessProcesses)
            {
                _allWorkflows.Add(workflow);
            }

            if (_loadedWorkflowFromProfile != null)
            {
                // The match ignores case, so a profile name "Invoice" is not added again if the
                // repository returns "invoice".
                if (_allWorkflows.FirstOrDefault(r => string.Compare(r.Name, _loadedWorkflowFromProfile.Name, true) == 0) == null)
                {
                    _allWorkflows.Add(_loadedWorkflowFromProfile);
                }
            }

            OnPropertyChanged("AllWorkflows");

            if (_allWorkflows.Count > 0)
            {
                ShowEmptyWorkflowList = false;
                WfWorkflowInformation curSelected = null;
                if (!string.IsNullOrEmpty(selectedWorkflow))
                {
                    curSelected = _allWorkflows.FirstOrDefault(r => string.Compare(r.Name, selectedWorkflow, true) == 0);
                }
                // This reruns LoadParameters even when the name is unchanged, because the new
                // object is a different reference; the cache then returns the earlier collection
                // when the key matches.
                SelectedWorkflow = curSelected ?? _allWorkflows[0];
            }
            else
            {
                ShowEmptyWorkflowList = true;
                SelectedWorkflow = null;
                if (string.IsNullOrEmpty(_bpProvider.Repository))
                {
                    EmptyListTips = LFCDialogRes.NoBpFound_Content;
                }
                else
                {
                    EmptyListTips = string.Format(LFCDialogRes.NoBpFoundWithRepo_Content, _bpProvider.Repository);
                }
            }
        }
        #endregion

        private void UpdateBusinessProcessId()
        {
            _businessProcessName = (_selectedWorkflow == null) ? "" : _selectedWorkflow.Name;
        }

        /// <summary>
        /// Builds the collection for the current selection. No selection gives an empty collection.
        /// A hit on repository and name gives the cached collection. Otherwise a new collection is
        /// built over the provider's parameter list for that name and cached. A name the provider
        /// lacks gives an empty collection that is not cached.
        /// </summary>
        private void LoadParameters()
        {

            if (_selectedWorkflow == null)
            {
                _parameterMappings = new ObservableCollection<WfParameterMappingModel>();
                return;
            }

            // On a miss, TryGetValue leaves the field null, but every following path assigns it
            // again.
            if(TryGetCacheValue(out _parameterMappings))
            { 
                return;
            }
                       
            if (_bpProvider.BusinessProcessParameterDict == null || !_bpProvider.BusinessProcessParameterDict.TryGetValue(_businessProcessName, out var parameters))
            {
                _parameterMappings = new ObservableCollection<WfParameterMappingModel>();
                return;
            }

            // The new collection copies item references, so the mapping objects are the ones held
            // in the provider's dictionary.
            _parameterMappings = new ObservableCollection<WfParameterMappingModel>(parameters);
            AddOrUpdateCache(_parameterMappings);
        }

        private string GenerateCacheKey()
        {
            // For example, repository "Main" and workflow "Invoice" give "Main-Invoice". The
            // repository is read at lookup time, so the same name under another repository gets
            // its own entry.
            return $"{_bpProvider.Repository}-{_businessProcessName}";
        }
        private bool TryGetCacheValue(out ObservableCollection<WfParameterMappingModel> value)
        {
            string cacheKey = GenerateCacheKey();
            return _parameterCache.TryGetValue(cacheKey, out value);
        }

        private void AddOrUpdateCache(ObservableCollection<WfParameterMappingModel> value)
        {
            string cacheKey = GenerateCacheKey();
            if (_parameterCache.ContainsKey(cacheKey))
            {
                _parameterCache[cacheKey] = value;
            }
            else
            {
                _parameterCache.Add(cacheKey, value);
            }
        }

        private bool CanPreviewBusinessProcess()
        {
            return ShowPreviewButton;
        }
        private void PreviewBusinessProcess()
        {
            // Re-checks the can-execute rule before opening the URL.
            if (ShowPreviewButton)
            {
                UrlUtils.OpenUri(_selectedWorkflow.PreviewUrl);
            }
        }
        #endregion

        #region IBusinessProcessModel Members

        /// <summary>
        /// Writes the business process name attribute and one WFParameterMapping element per
        /// mapping, holding its name and multi-value flag. A single-value mapping adds one value
        /// attribute; a multi-value mapping adds one per list entry, all under the same attribute
        /// name. SelectedWorkflow must be set.
        /// </summary>
        public void ToLFCStep(LFCStepDef step)
        {
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.BusinessProcessName, Value = SelectedWorkflow.Name});
            foreach (var mapping in ParameterMappings)
            {
                LFCElementDef eleDef = new LFCElementDef() { Name = BuiltInConstant.WFParameterMapping };
                eleDef.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WFParameterName, Value = mapping.ParaName});
                eleDef.Attributes.Add(new LFCAttributeDef()
                    { Name = BuiltInConstant.WFParameterIsMultiValue, Value = Convert.ToString(mapping.IsMultiValue) });
                if (!mapping.IsMultiValue)
                {
                    eleDef.Attributes.Add(new LFCAttributeDef()
                        { Name = BuiltInConstant.WFParameterValue, Value = mapping.ParaValue});
                }
                else
                {
                    foreach (var value in mapping.ParaValueList)
                    {
                        eleDef.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WFParameterValue, Value = value.Value });
                    }
                }
                step.Elements.Add(eleDef);
            }
        }

        /// <summary>
        /// Restores from the first saved step and returns false, changing nothing, when there is no
        /// business process name attribute. Otherwise it adds a placeholder workflow carrying only
        /// that name and selects the first case-insensitive match, which loads that workflow's
        /// parameters. Each saved mapping then updates the existing mapping of the same name, or is
        /// appended as a new one.
        /// </summary>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            LFCStepDef step = steps[0];
            string bpName = null;

            // If the attribute repeats, the last value wins.
            foreach (LFCAttributeDef attDef in step.Attributes)
            {
                if (attDef.Name == BuiltInConstant.BusinessProcessName)
                {
                    bpName = attDef.Value;
                }
            }

            if (string.IsNullOrEmpty(bpName))
            {
                return false;
            }

            _loadedWorkflowFromProfile = new WfWorkflowInformation(){Name = bpName};
            _allWorkflows.Add(_loadedWorkflowFromProfile);
            // The placeholder was just added, so this loop always finds a match; an earlier entry
            // with the same name is picked over it.
            foreach (WfWorkflowInformation wf in _allWorkflows)
            {
                if (string.Compare(wf.Name, bpName, true) == 0)
                {
                    SelectedWorkflow = wf;
                    break;
                }
            }

            foreach (var eleDef in step.Elements)
            {
                if (eleDef.Name == BuiltInConstant.WFParameterMapping)
                {
                    string paraName = "";
                    bool isMultiValue = false;
                    List<string> paraValues = new List<string>();
                    // Value attributes are collected in order, and attributes with other names are
                    // ignored.
                    foreach (var attDef in eleDef.Attributes)
                    {
                        if (attDef.Name == BuiltInConstant.WFParameterName)
                        {
                            paraName = attDef.Value;
                        }
                        else if (attDef.Name == BuiltInConstant.WFParameterIsMultiValue)
                        {
                            // Convert.ToBoolean reads the "True"/"False" text that ToLFCStep
                            // writes.
                            isMultiValue = Convert.ToBoolean(attDef.Value);
                        }
                        else if (attDef.Name == BuiltInConstant.WFParameterValue)
                        {
                            paraValues.Add(attDef.Value);
                        }
                    }

                    bool needCreateNewMapping = true;
                    foreach (var mapping in ParameterMappings)
                    {
                        // Parameter names are compared case-sensitively, unlike workflow names.
                        // The existing mapping keeps its own IsMultiValue; the saved flag is not
                        // applied to it.
                        if (mapping.ParaName == paraName)
                        {
                            if (mapping.IsMultiValue)
                            {
                                mapping.ParaValueList.Clear();
                                foreach (string paraValue in paraValues)
                                {
                                    mapping.ParaValueList.Add(new WfParameterValueModel(){Value = paraValue});
                                }
                            }
                            else
                            {
                                // A single-value mapping takes only the first saved value; with no
                                // saved values it keeps its current one.
                                if (paraValues.Count > 0)
                                {
                                    mapping.ParaValue = paraValues[0];
                                }
                            }
                            needCreateNewMapping = false;
                            break;
                        }
                    }

                    if (needCreateNewMapping)
                    {
                        WfParameterMappingModel mapping = new WfParameterMappingModel();
                        mapping.ParaName = paraName;
                        // The display name is set to the parameter name.
                        mapping.DisplayName = paraName;
                        mapping.IsMultiValue = isMultiValue;
                        if (mapping.IsMultiValue)
                        {
                            mapping.ParaValueList.Clear();
                            foreach (string paraValue in paraValues)
                            {
                                mapping.ParaValueList.Add(new WfParameterValueModel() {Value = paraValue});
                            }
                        }
                        else
                        {
                            if (paraValues.Count > 0)
                            {
                                mapping.ParaValue = paraValues[0];
                            }
                        }
                        // Added to the current collection, which may be the cached one, so the new
                        // mapping stays with that workflow's cache entry.
                        ParameterMappings.Add(mapping);
                    }
                }
            }
            return true;
        }

        #endregion

        #region Private Members
        private IBusinessProcessProvider _bpProvider;
        private ObservableCollection<WfWorkflowInformation> _allWorkflows;
        private bool _showEmptyBpList;
        private string _emptyListTips;
        private ICommand _previewCommand;
        private WfWorkflowInformation _selectedWorkflow;
        private string _businessProcessName;
        private ObservableCollection<WfParameterMappingModel> _parameterMappings;
        private Dictionary<string, ObservableCollection<WfParameterMappingModel>> _parameterCache;
        private WfParameterMappingModel _selectedParameter;
        private ITokenProvider _tokenProvider;
        /// <summary>
        /// Placeholder made from a saved step; it stays in AllWorkflows across reloads only while
        /// no repository workflow has the same name.
        /// </summary>
        private WfWorkflowInformation _loadedWorkflowFromProfile;
        /// <summary>
        /// Set from LoadBusinessProcessInfo and false until LoadBusinessProcesses runs.
        /// </summary>
        private bool _businessProcessLoaded;
        #endregion
    }
}
