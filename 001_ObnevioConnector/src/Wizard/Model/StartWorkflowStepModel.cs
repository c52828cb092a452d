/*
 * Builds a one-page wizard that starts a workflow on the current document and saves its choice as
 * a single step definition. With no repository or search page, the workflow model supplies all of
 * the saved data: its URL, the selected workflow's name, the starting entry origin and one child
 * element per parameter mapping. CheckLFCStepCompatibilityInternal loads a saved step back into
 * the run-process model and its workflow. Close disposes the workflow, and the parent-window
 * methods rely on the single page having been built.
 */
using Obnevio.Connector.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Wizard.Model
{
    internal class StartWorkflowStepModel : StepModelBase, IParentWindowProvider
    {
        private List<WizardStep> _steps;
        private RunProcessModel _runProcessModel;
        
        public StartWorkflowStepModel(Token.ITokenProvider tokenProvider, IApplicationOptionProvider appOptions) : base()
        {
            // No repository model is passed (businessProvider is null), so the workflow page works
            // without a connection page in front of it.
            _runProcessModel = new RunProcessModel(tokenProvider, businessProvider: null, appOptions, true);
            // Setting RunProcess on the options object happens when this model is constructed.
            appOptions.RunProcess = true;
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            { 
                // Only the run-process page exists. Unlike the search-based models, nothing is
                // registered as a parent-window provider here.
                _steps = new List<WizardStep>
                {
                    new WizardStep(new ViewModel.CALDADORWizardRunProcessPageViewModel(_runProcessModel, this), typeof(View.CALDADORWizardRunProcessPageView)),
                };
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            // Expects at least one step; an empty array throws IndexOutOfRangeException rather
            // than returning false.
            if(BuiltInConstant.Convert(steps[0].Type) == CALDADORBuiltInStep.StartWorkflowCurrentDoc)
            {
                _runProcessModel.AssociatedSteps = steps;
                // Both models take the array before the length test, so a matching step with extra
                // steps after it is loaded but reported as incompatible.
                _runProcessModel.Workflow.AssociatedSteps = steps;
            }
            else
            {
                return false;
            }
            return steps.Length == 1;
        }

        protected override CALDADORStepDef[] ToLFCStepDefInternal()
        {
            CALDADORStepDef stepDef = new CALDADORStepDef
            {
                Type = BuiltInConstant.Convert(CALDADORBuiltInStep.StartWorkflowCurrentDoc),
            };

            // No connection or query attributes are written; the step starts with the workflow
            // URL.
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.WorkflowUrl,
                Value = _runProcessModel.Workflow.Url,
            });
            // Reading SelectedWorkflow.Name throws NullReferenceException if no workflow has been
            // chosen.
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.WorkflowName,
                Value = _runProcessModel.Workflow.SelectedWorkflow.Name,
            });
            // Saved as the enum's integer value, not its name.
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.StartingEntryOrigin,
                Value = Convert.ToString((int)_runProcessModel.Workflow.StartingEntryOrigin),
            });
            // Each parameter mapping becomes a separate child element holding its name, its
            // multi-value flag and its values.
            foreach (var para in _runProcessModel.Workflow.ParameterMappings)
            {
                CALDADORElementDef element = new CALDADORElementDef
                {
                    Name = BuiltInConstant.WFParameterMapping
                };
                element.Attributes.Add(new CALDADORAttributeDef
                {
                    Name = BuiltInConstant.WFParameterName,
                    Value = para.ParaName
                });
                element.Attributes.Add(new CALDADORAttributeDef
                {
                    Name = BuiltInConstant.WFParameterIsMultiValue,
                    Value = Convert.ToString(para.IsMultiValue)
                });
                // Single-value parameters store one value attribute from ParaValue.
                if (!para.IsMultiValue)
                {
                    element.Attributes.Add(new CALDADORAttributeDef
                    {
                        Name = BuiltInConstant.WFParameterValue,
                        Value = para.ParaValue
                    });
                }
                else
                {
                    // Multi-value parameters repeat the value attribute for each list entry. Two
                    // values give four attributes in all; an empty list gives only the name and
                    // the flag.
                    foreach (var value in para.ParaValueList)
                    {
                        element.Attributes.Add(new CALDADORAttributeDef
                        {
                            Name = BuiltInConstant.WFParameterValue,
                            Value = value.Value
                        });
                    }
                }
                stepDef.Elements.Add(element);
            }

            return new CALDADORStepDef[]
            {
                stepDef,
            };
        }

        public override void Close()
        {
            // Releases the workflow model created in the constructor.
            _runProcessModel.Workflow.Dispose();
        }

        public Window GetParentWindow()
        {
            // Throws NullReferenceException if GetWizardStepsInternal has not run; otherwise
            // returns the owner of the only page's context.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            WindowInteropHelper helper = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            // Returns IntPtr.Zero while the owner window has no native handle.
            return helper.Handle;
        }
    }
}
