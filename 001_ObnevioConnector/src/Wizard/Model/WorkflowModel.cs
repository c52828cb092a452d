/*
 * Holds the settings of a workflow-starting step and raises change notices so a page can bind to
 * them. InitializeFromStep fills the server address, the chosen workflow, the starting-entry
 * origin and the parameter mappings from the first step's attributes and elements. LoadWorkflows
 * then replaces the workflow list with the server's own list and keeps the earlier choice by name.
 * Listeners are told to re-read IsValid whenever Url or SelectedWorkflow changes, and Dispose
 * clears the parameter mappings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LFC.Workflow.ClientLib;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// The workflow a step starts: the workflow server's address, the workflow's name, which
    /// entries it starts on and the values of its parameters.
    /// </summary>
    internal class WorkflowModel : LFCNotifyPropertyChangedBase, IInitializeFromStep, IDisposable
    {
        private string _url;
        private WfWorkflowInformation _selectedWorkflow;
        private StartingEntrySource _startingEntryOrigin;

        public WorkflowModel(ITokenProvider tokenProvider, bool showStartingEntryOrigin)
        {
            ShowStartingEntryOrigin = showStartingEntryOrigin;
            ParameterMappings = new ObservableCollection<WfParameterMappingModel>();
            AllWorkflows = new ObservableCollection<WfWorkflowInformation>();
        }

        public bool ShowStartingEntryOrigin { get; }

        public string Url
        {
            get { return _url; }
            set
            {
                if (value == _url)
                    return;
                _url = value;
                OnPropertyChanged(nameof(Url));
                // IsValid depends on the address, so bound validation is refreshed along with it.
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public WfWorkflowInformation SelectedWorkflow
        {
            get { return _selectedWorkflow; }
            set
            {
                if (value == _selectedWorkflow)
                    return;
                _selectedWorkflow = value;
                OnPropertyChanged(nameof(SelectedWorkflow));
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public StartingEntrySource StartingEntryOrigin
        {
            get { return _startingEntryOrigin; }
            set
            {
                if (value == _startingEntryOrigin)
                    return;
                _startingEntryOrigin = value;
                OnPropertyChanged(nameof(StartingEntryOrigin));
            }
        }

        public ObservableCollection<WfParameterMappingModel> ParameterMappings { get; }

        /// <summary>
        /// The workflows of the server at Url, once loaded; a workflow chosen before stays listed.
        /// </summary>
        public ObservableCollection<WfWorkflowInformation> AllWorkflows { get; }

        /// <summary>
        /// Lists the workflows of the server at Url and keeps the choice by name; a server that
        /// cannot be reached is shown.
        /// </summary>
        public void LoadWorkflows()
        {
            // The name is captured before the list is cleared because the choice is matched again
            // by name, not by object.
            string selected = _selectedWorkflow?.Name;
            AllWorkflows.Clear();
            try
            {
                using (WorkflowClient client = new WorkflowClient(_url))
                {
                    foreach (WfWorkflowInformation workflow in client.GetWorkflows())
                        AllWorkflows.Add(workflow);
                }
            }
            catch (WfException ex)
            {
                // Only WfException is caught and shown. The list keeps whatever was added before
                // the failure, and the matching below still runs.
                MessageBoxUtil.ShowException(IntPtr.Zero, ex);
            }
            // The match ignores case. For example, a chosen "Invoice" finds the server's
            // "INVOICE", and that server object becomes the selection.
            WfWorkflowInformation match = AllWorkflows.FirstOrDefault(w => string.Equals(w.Name, selected, StringComparison.OrdinalIgnoreCase));
            // If the server lacks the workflow or could not be read, the old object is listed
            // again so the choice survives.
            if (match == null && _selectedWorkflow != null)
                AllWorkflows.Add(match = _selectedWorkflow);
            // The field is cleared first so that the setter sees a change and raises
            // SelectedWorkflow and IsValid, even when match is the same object as before.
            _selectedWorkflow = null;
            SelectedWorkflow = match;
        }

        /// <summary>
        /// A workflow is started only with a server address and a name.
        /// </summary>
        public bool IsValid
        {
            // Values made only of whitespace count as missing.
            get { return !string.IsNullOrWhiteSpace(_url) && !string.IsNullOrWhiteSpace(_selectedWorkflow?.Name); }
        }

        public LFCStepDef[] AssociatedSteps { get; set; }

        /// <summary>
        /// Reads the address, name, entry origin and parameters of the first step.
        /// </summary>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Only the first step is read. An empty array throws IndexOutOfRangeException.
            LFCStepDef step = steps[0];
            foreach (LFCAttributeDef attr in step.Attributes)
            {
                if (attr.Name == BuiltInConstant.WorkflowUrl)
                    Url = attr.Value;
                else if (attr.Name == BuiltInConstant.WorkflowName && !string.IsNullOrEmpty(attr.Value))
                {
                    WfWorkflowInformation workflow = new WfWorkflowInformation { Name = attr.Value };
                    // A placeholder holding only the name is listed so the saved choice shows
                    // before LoadWorkflows runs. LoadWorkflows later swaps it for the server's
                    // entry with the same name.
                    AllWorkflows.Add(workflow);
                    SelectedWorkflow = workflow;
                }
                else if (attr.Name == BuiltInConstant.StartingEntryOrigin && int.TryParse(attr.Value, out int origin))
                    StartingEntryOrigin = (StartingEntrySource)origin;
            }
            // The mappings are cleared so that a repeated call does not duplicate them.
            ParameterMappings.Clear();
            foreach (LFCElementDef element in step.Elements)
            {
                if (element.Name != BuiltInConstant.WFParameterMapping)
                    continue;
                WfParameterMappingModel mapping = new WfParameterMappingModel();
                foreach (LFCAttributeDef attr in element.Attributes)
                {
                    // The parameter name is both the key saved with the step and the text shown.
                    if (attr.Name == BuiltInConstant.WFParameterName)
                        mapping.ParaName = mapping.DisplayName = attr.Value;
                    else if (attr.Name == BuiltInConstant.WFParameterIsMultiValue)
                        mapping.IsMultiValue = Convert.ToBoolean(attr.Value);
                    else if (attr.Name == BuiltInConstant.WFParameterValue)
                    {
                        // Only the first value attribute becomes ParaValue, while every value goes
                        // to the list. For example, values "a" then "b" give ParaValue "a" and the
                        // list [a, b].
                        mapping.ParaValue = mapping.ParaValue ?? attr.Value;
                        mapping.ParaValueList.Add(new WfParameterValueModel { Value = attr.Value });
                    }
                }
                ParameterMappings.Add(mapping);
            }
            // Returns true when a workflow is selected, normally because the step carried a
            // non-empty workflow name.
            return SelectedWorkflow != null;
        }

        public void Dispose()
        {
            ParameterMappings.Clear();
        }
    }
}
