/*
 * Converts between a TargetApplicationModel and a two-part step sequence: a window-switch step
 * followed by write-control steps. CheckLFCStepCompatibilityInternal reads an existing sequence
 * into the model, and ToLFCStepDefInternal builds a fresh sequence from it. The wizard page
 * receives this object as its ITargetApplicationProvider and edits the same model through
 * TargetApplication. Close disposes the model and Reset clears it, and both act on whatever
 * instance TargetApplication holds at that moment.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.ViewModel;
using Obnevio.Connector.Wizard.View;
using System;
using System.Collections.Generic;
using System.Security.Policy;

namespace Obnevio.Connector.Wizard.Model
{
    internal class PullFromExternalSourceStepModel : StepModelBase, ITargetApplicationProvider
    {
        /// <summary>
        /// The model is created here, but the TargetApplication setter can replace it. Every later
        /// read, write and dispose then uses the replacement.
        /// </summary>
        public PullFromExternalSourceStepModel(ITokenProvider tokenProvider) : base()
        {
            _targetAppModel = new TargetApplicationModel(tokenProvider);
        }

        private List<WizardStep> _steps;
        public TargetApplicationModel TargetApplication
        {
            get => _targetAppModel;
            set => _targetAppModel = value;
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            // The page list is built on the first call and returned on every later call, so the
            // page view model and its state last for the life of this object.
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(new CALDADORWizardWriteCtrlPageViewModel(this), typeof(CALDADORWizardWriteCtrlPageView)),
                };
            }

            return _steps;
        }

        /// <summary>
        /// When the first step is read, an attribute whose name matches no built-in name is kept
        /// only if it matches an entry here, ignoring case. Any other such attribute is dropped.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>()
        {
            BuiltInConstant.TimeOut,
        };

        private TargetApplicationModel _targetAppModel;

        /// <summary>
        /// Accepts a sequence whose first step is a window switch and whose remaining steps are all
        /// write-control steps. It needs at least one step, because steps[0] is read without a
        /// length check. The model fields from the first step are written before the remaining
        /// steps are checked, so a false result can still leave the model partly filled.
        /// </summary>
        protected override bool CheckLFCStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            CALDADORStepDef stepFirst = steps[0];
            if (BuiltInConstant.Convert(stepFirst.Type) != CALDADORBuiltInStep.SwitchWorkingWindow)
            {
                return false;
            }

            _targetAppModel.ManuallySwitch = stepFirst.ManuallyRun;
            _targetAppModel.Instructions = stepFirst.Instruction;
            _targetAppModel.FlowId = stepFirst.LoadedFlowId;
            // The attributes are applied in order. Url and WindowTitle each set the criteria type
            // to Specific and flip the browser and desktop flags, so whichever of the two comes
            // last decides the application kind. Either Program or Arguments alone is enough to
            // turn on LaunchExternalApp.
            foreach (CALDADORAttributeDef attr in stepFirst.Attributes)
            {
                if (attr.Name == BuiltInConstant.ProcessName)
                {
                    _targetAppModel.ProcessName = attr.Value;
                }
                else if (attr.Name == BuiltInConstant.Url)
                {
                    _targetAppModel.AppCriteriaType = CriteriaType.Specific;
                    _targetAppModel.URL = attr.Value;
                    _targetAppModel.IsBrowser = true;
                    _targetAppModel.IsDesktop = false;
                }
                else if (attr.Name == BuiltInConstant.WindowTitle)
                {
                    _targetAppModel.AppCriteriaType = CriteriaType.Specific;
                    _targetAppModel.WindowTitle = attr.Value;
                    _targetAppModel.IsBrowser = false;
                    _targetAppModel.IsDesktop = true;
                }
                else if (attr.Name == BuiltInConstant.WindowClass)
                {
                    _targetAppModel.WindowClass = attr.Value;
                }
                else if (attr.Name == BuiltInConstant.PreferWeb)
                {
                    // Convert.ToBoolean accepts "True" or "False" in any case and returns false
                    // for null. Any other text throws FormatException.
                    _targetAppModel.WindowAnalyseMode = Convert.ToBoolean(attr.Value) ? CALDADORWindowAnalyseMode.JS : CALDADORWindowAnalyseMode.Accessibility;
                }
                else if (attr.Name == BuiltInConstant.Program)
                {
                    _targetAppModel.AppPath = attr.Value;
                    _targetAppModel.LaunchExternalApp = true;
                }
                else if (attr.Name == BuiltInConstant.Arguments)
                {
                    _targetAppModel.Arguments = attr.Value;
                    _targetAppModel.LaunchExternalApp = true;
                }
                else
                {
                    if (CustomizeAttributeNames.Exists(r => string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        _targetAppModel.CustomizedAttributes.Add(attr);
                    }
                }
            }


            // The check starts at index 1, so a sequence holding only the switch step passes and
            // yields an empty AssociatedSteps array.
            int i = 1;
            for (; i < steps.Length; i++)
            {
                if (BuiltInConstant.Convert(steps[i].Type) != CALDADORBuiltInStep.WriteControl)
                {
                    return false;
                }
            }

            // The copy holds everything after the switch step. For example, three input steps give
            // an array of two that holds steps[1] and steps[2].
            CALDADORStepDef[] arr = new CALDADORStepDef[steps.Length - 1];
            Array.Copy(steps, 1, arr, 0, arr.Length);
            _targetAppModel.AssociatedSteps = arr;

            return true;
        }

        /// <summary>
        /// Always returns exactly two steps: the switch step first, which is the order the
        /// compatibility check expects on reload, and then one write-control step. That step holds
        /// one element per write mapping, plus an optional commit element at the end.
        /// </summary>
        protected override CALDADORStepDef[] ToLFCStepDefInternal()
        {
            CALDADORStepDef stepDef1 = new CALDADORStepDef() { Type = BuiltInConstant.Convert(CALDADORBuiltInStep.SwitchWorkingWindow) };
            stepDef1.WorkingWindow = _targetAppModel.AppWindowHandle;

            stepDef1.ManuallyRun = _targetAppModel.ManuallySwitch;
            stepDef1.Instruction = _targetAppModel.Instructions;
            stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.ProcessName, Value = _targetAppModel.ProcessName });
            stepDef1.LoadedFlowId = _targetAppModel.FlowId;

            // With Whole criteria, the URL or title is passed through RegularExpressionUtil before
            // it is stored. With any other criteria type, it is written exactly as entered.
            if (_targetAppModel.IsBrowser)
            {
                var url = _targetAppModel.AppCriteriaType == CriteriaType.Whole ?
                    RegularExpressionUtil.RegURL(_targetAppModel.URL) :
                    _targetAppModel.URL;
                stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Url, Value = url });
            }
            else
            {
                var title = _targetAppModel.AppCriteriaType == CriteriaType.Whole ?
                    RegularExpressionUtil.RegTitle(_targetAppModel.WindowTitle) :
                    _targetAppModel.WindowTitle;
                stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.WindowTitle, Value = title });
            }

            stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.WindowClass, Value = _targetAppModel.WindowClass });
            // Convert.ToString(bool) writes "True" or "False", which the Convert.ToBoolean call in
            // the reader parses back. The value is "True" only for JS analyse mode.
            stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.PreferWeb, Value = Convert.ToString(_targetAppModel.WindowAnalyseMode == CALDADORWindowAnalyseMode.JS) });

            // Program and Arguments are written together or not at all, matching the reader, where
            // either one turns the flag on.
            if (_targetAppModel.LaunchExternalApp)
            {
                stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Program, Value = _targetAppModel.AppPath });
                stepDef1.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Arguments, Value = _targetAppModel.Arguments });
            }

            // A customized attribute replaces any attribute already added with the same name,
            // ignoring case, and is appended at the end. As a result, it overrides the built-in
            // value of the same name. Reading matches names with InvariantCultureIgnoreCase, while
            // this step uses OrdinalIgnoreCase.
            foreach (var attr in _targetAppModel.CustomizedAttributes)
            {
                stepDef1.Attributes.RemoveAll(a => string.Equals(attr.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                stepDef1.Attributes.Add(attr);
            }

            CALDADORStepDef stepDef2 = new CALDADORStepDef() { Type = BuiltInConstant.Convert(CALDADORBuiltInStep.WriteControl) };
            foreach (var mapping in _targetAppModel.WriteMappings)
            {
                CALDADORElementDef element = new CALDADORElementDef();
                element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Condition, Value = mapping.Condition });
                element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.FillValue, Value = mapping.CtrlValue });
                element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Hint, Value = mapping.CtrlName });
                element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Pattern, Value = Convert.ToString(mapping.CtrlPattern) });
                // Only the Javascript pattern gets a script attribute. An explicit script takes
                // precedence, and otherwise one is generated from the mapping.
                if (mapping.CtrlPattern == Service.PushDataPattern.Javascript)
                {
                    if (!string.IsNullOrEmpty(mapping.Javascript))
                    {
                        element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Javascript, Value = mapping.Javascript });
                    }
                    else
                    {
                        element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Javascript, Value = mapping.GetJavascriptForWrite() });
                    }
                }
                stepDef2.Elements.Add(element);
            }

            // The commit element is added after all mapping elements, so it is the last element of
            // the write step.
            if (_targetAppModel.NeedCommit)
            {
                if (_targetAppModel.CommitMethod == CALDADORCommitMethod.CommitControl)
                {
                    CALDADORElementDef element;
                    element = new CALDADORElementDef() { Name = BuiltInConstant.CommitControlElementName }; 
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Condition, Value = _targetAppModel.CommitControl.Condition });
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.FillValue, Value = _targetAppModel.CommitControl.CtrlValue });
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Hint, Value = _targetAppModel.CommitControl.CtrlName });
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Pattern, Value = Convert.ToString(_targetAppModel.CommitControl.CtrlPattern) });
                    if (_targetAppModel.CommitControl.CtrlPattern == Service.PushDataPattern.Javascript)
                    {
                        if (!string.IsNullOrEmpty(_targetAppModel.CommitControl.Javascript))
                        {
                            element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Javascript, Value = _targetAppModel.CommitControl.Javascript });
                        }
                        else
                        {
                            element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Javascript, Value = _targetAppModel.CommitControl.GetJavascriptForWrite() });
                        }
                    }
                    
                    stepDef2.Elements.Add(element);
                }
                else if (_targetAppModel.CommitMethod == CALDADORCommitMethod.SendKeyboardEnter)
                {
                    CALDADORElementDef element;
                    element = new CALDADORElementDef() { Name = BuiltInConstant.CommitKeyboardElementName };
                    // Keyboard commit reuses the condition of the last write mapping, so Enter is
                    // sent where the last value was written. With no mappings, it falls back to
                    // "/Root[1]".
                    string cond = _targetAppModel.WriteMappings != null && _targetAppModel.WriteMappings.Count > 0 ? _targetAppModel.WriteMappings[_targetAppModel.WriteMappings.Count - 1].Condition: "/Root[1]";
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Condition, Value = cond});
                    // FillValue is fixed at "1". Hint and Pattern both carry the name of the
                    // Keyboard pattern.
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.FillValue, Value = "1" });
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Hint, Value = Convert.ToString(Service.PushDataPattern.Keyboard) });
                    element.Attributes.Add(new CALDADORAttributeDef() { Name = BuiltInConstant.Pattern, Value = Convert.ToString(Service.PushDataPattern.Keyboard) });

                    stepDef2.Elements.Add(element);
                }
            }

            return new CALDADORStepDef[]
            {
                stepDef1,
                stepDef2,
            };
        }

        public override void Close()
        {
            _targetAppModel.Dispose();
        }

        public override void Reset()
        {
            _targetAppModel.Reset();
        }
    }
}
