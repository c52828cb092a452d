/*
 * Holds the choice of what runs after the other wizard actions, either a workflow or a business
 * process, along with the two models that describe each option. ToCALDADORStepDef adds to or fills
 * step definitions from the chosen option, but only when the shared application options have
 * RunProcess turned on. CheckCALDADORStepCompatibilityInternal goes the other way: it recognizes
 * stored steps, hands them to the matching model and turns RunProcess on. Selecting the
 * business-process option triggers loading the business process list.
 */
using Obnevio.Connector.Dialogs.ViewModel;
using Obnevio.Connector.Dialogs;
using Obnevio.Connector.Models;
using Obnevio.Connector.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Obnevio.Connector.Token;

namespace Obnevio.Connector.Wizard.Model
{
    internal class RunProcessModel : CALDADORNotifyPropertyChangedBase, IDisposable, IInitializeFromStep
    {
        public RunProcessModel(ITokenProvider tokenProvider, IBusinessProcessProvider businessProvider, IApplicationOptionProvider appOptions, bool hasSingleFollowedOption = false)
        {
            _tokenProvider = tokenProvider;
            _businessProvider = businessProvider;
            _businessProcessModel = new BusinessProcessModel(tokenProvider, businessProvider);
            _workflowModel = new WorkflowModel(tokenProvider, true);
            _isBusinessProcessEnabled = businessProvider != null;
            // The default is StartWorkflow unless a single followed option is requested and a
            // business provider exists. For example, hasSingleFollowedOption true with a non-null
            // provider gives StartBusinessProcess, while false gives StartWorkflow whatever the
            // provider.
            _processOption = !hasSingleFollowedOption || businessProvider == null ? CALDADORFollowedAction.StartWorkflow : CALDADORFollowedAction.StartBusinessProcess;

            _appOptions = appOptions;
            _hasSingleFollowedOption = hasSingleFollowedOption;
        }

        public bool HasSingleFollowedOption => _hasSingleFollowedOption;
        private bool _hasSingleFollowedOption;
        public IApplicationOptionProvider AppOptions => _appOptions;
        public CALDADORFollowedAction ProcessOption
        {
            get => _processOption;
            // An unchanged value returns early, so nothing is reloaded and no change is reported.
            // On a real change, the business process load is requested before PropertyChanged is
            // raised.
            set
            {
                if (value == _processOption)
                    return;
                _processOption = value;
                CheckIfLoadBusinessProcess();
                OnPropertyChanged(nameof(ProcessOption));
            }
        }
        public WorkflowModel Workflow => _workflowModel;
        public BusinessProcessModel BusinessProcess => _businessProcessModel;
        public bool IsBusinessProcessEnabled
        {
            get => _isBusinessProcessEnabled;
            set
            {
                if (value == _isBusinessProcessEnabled)
                    return;
                _isBusinessProcessEnabled = value;
                OnPropertyChanged(nameof(IsBusinessProcessEnabled));
            }
        }

        public IBusinessProcessProvider BusinessProvider => _businessProvider;

        private BusinessProcessModel _businessProcessModel;
        private WorkflowModel _workflowModel;
        private CALDADORFollowedAction _processOption;
        private ITokenProvider _tokenProvider;
        private bool _isBusinessProcessEnabled;
        private IApplicationOptionProvider _appOptions;
        private IBusinessProcessProvider _businessProvider;

        public CALDADORStepDef[] AssociatedSteps { get; set; }

        /// <summary>
        /// Only the workflow model is disposed here.
        /// </summary>
        public void Dispose()
        {
            _workflowModel.Dispose();
        }

        public void CheckIfLoadBusinessProcess()
        {
            if (_processOption == CALDADORFollowedAction.StartBusinessProcess)
            {
                _businessProcessModel.LoadBusinessProcesses();
            }
        }

        /// <summary>
        /// When RunProcess is off, the input array is returned unchanged. For a workflow, a new
        /// array is returned with a start-workflow step appended. For a business process, the last
        /// input step is filled in place and the same array is returned, so stepDef must not be
        /// empty in that case.
        /// </summary>
        public CALDADORStepDef[] ToCALDADORStepDef(CALDADORStepDef[] stepDef)
        {
            if (!_appOptions.RunProcess)
            {
                return stepDef;
            }

            if (ProcessOption == CALDADORFollowedAction.StartWorkflow)
            {
                CALDADORStepDef runWorkflow = new CALDADORStepDef() { Type = BuiltInConstant.Convert(CALDADORBuiltInStep.StartWorkflowAfterOtherAction) };
                runWorkflow.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.WorkflowUrl, Value = _workflowModel.Url });
                // SelectedWorkflow is read without a null check, so a workflow must be selected
                // before this runs.
                runWorkflow.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.WorkflowName, Value = _workflowModel.SelectedWorkflow.Name });
                runWorkflow.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.StartingEntryOrigin, Value = Convert.ToString((int)_workflowModel.StartingEntryOrigin) });
                foreach (var para in _workflowModel.ParameterMappings)
                {
                    CALDADORElementDef element = new CALDADORElementDef() { Name = BuiltInConstant.WFParameterMapping };
                    element.Attributes.Add(new CALDADORAttributeDef { Name = BuiltInConstant.WFParameterName, Value = para.ParaName });
                    element.Attributes.Add(new CALDADORAttributeDef { Name = BuiltInConstant.WFParameterIsMultiValue, Value = Convert.ToString(para.IsMultiValue) });
                    // A multi-value parameter produces one WFParameterValue attribute per list
                    // entry, all with the same name. For example, three values give three
                    // attributes. A single-value parameter gives exactly one.
                    if (!para.IsMultiValue)
                    {
                        element.Attributes.Add(new CALDADORAttributeDef { Name = BuiltInConstant.WFParameterValue, Value = para.ParaValue });
                    }
                    else
                    {
                        foreach (var value in para.ParaValueList)
                        {
                            element.Attributes.Add(new CALDADORAttributeDef { Name = BuiltInConstant.WFParameterValue, Value = value.Value });
                        }
                    }
                    runWorkflow.Elements.Add(element);
                }

                List<CALDADORStepDef> ret = new List<CALDADORStepDef>();
                ret.AddRange(stepDef);
                ret.Add(runWorkflow);
                return ret.ToArray();
            }
            else if (ProcessOption == CALDADORFollowedAction.StartBusinessProcess)
            {
                _businessProcessModel.ToLFCStep(stepDef[stepDef.Length - 1]);
                return stepDef;
            }
            return stepDef;
        }

        /// <summary>
        /// A single step always counts as compatible, but it is associated, and RunProcess turned
        /// on, only when it carries a non-empty business process name. With two steps, the sequence
        /// is compatible only if the second is a start-workflow step, and only that second step
        /// goes to the workflow model. Any other length, including zero, returns false.
        /// </summary>
        public bool CheckCALDADORStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            if (steps.Length == 1)
            {
                foreach (var atrr in steps[0].Attributes)
                {
                    bool isBp = atrr.Name == BuiltInConstant.BusinessProcessName;
                    if (isBp)
                    {
                        if (!string.IsNullOrEmpty(atrr.Value))
                        {
                            AssociatedSteps = steps;
                            _businessProcessModel.AssociatedSteps = steps;
                            _appOptions.RunProcess = true;
                        }
                    }
                }

                return true;
            }
            else if (steps.Length == 2)
            {
                bool isWf = BuiltInConstant.Convert(steps[1].Type) == CALDADORBuiltInStep.StartWorkflowAfterOtherAction;
                if (isWf)
                {
                    AssociatedSteps = steps;
                    _workflowModel.AssociatedSteps = new CALDADORStepDef[] { steps[1] };
                    _appOptions.RunProcess = true;
                }
                return isWf;
            }
            return false;
        }

        /// <summary>
        /// The business process model is tried first. The option field is set directly rather than
        /// through ProcessOption, so no load is triggered and no change is reported.
        /// </summary>
        public bool InitializeFromStep(CALDADORStepDef[] steps)
        {
            if (InitializeFromStepHandler.Initialize(_businessProcessModel))
            {
                _processOption = CALDADORFollowedAction.StartBusinessProcess;
                return true;
            }
            else if (InitializeFromStepHandler.Initialize(_workflowModel))
            {
                _processOption = CALDADORFollowedAction.StartWorkflow;
                return true;
            }
            return false;
        }
    }
}
