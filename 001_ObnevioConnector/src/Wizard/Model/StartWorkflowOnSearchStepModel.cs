/*
 * Builds one step definition that signs in to a repository, runs a search and then starts a
 * workflow, together with its parameter mappings. Three wizard pages (connection, search,
 * workflow) share this object's models. CheckLFCStepCompatibilityInternal loads a saved step into
 * those models, and ToLFCStepDefInternal flattens them back into a single step definition:
 * connection, query and workflow data become attributes, and each workflow parameter becomes a
 * child element. Close disposes the workflow model. The parent-window methods need
 * GetWizardStepsInternal to have run first.
 */
using Obnevio.Connector.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    internal class StartWorkflowOnSearchStepModel : StepModelBase, IParentWindowProvider
    {
        private List<WizardStep> _steps;
        private NetworkRepositoryModel _repoModel;
        private SearchModel _searchModel;
        private RunProcessModel _runProcessModel;
        
        public StartWorkflowOnSearchStepModel(Token.ITokenProvider tokenProvider, IApplicationOptionProvider appOptions) : base()
        {
            _repoModel = new NetworkRepositoryModel(true, true, true);
            _searchModel = new SearchModel(_repoModel, tokenProvider);
            // businessProvider is null here, so the run-process model is not given _repoModel.
            // Only the search page shares the connection chosen on the first page.
            _runProcessModel = new RunProcessModel(tokenProvider, businessProvider: null, appOptions, true);
            appOptions.RunProcess = true;
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            // Built once, so the pages keep their view models across calls. _repoModel gets its
            // window provider only after the list exists, because that provider reads _steps[0].
            if (_steps == null)
            { 
                _steps = new List<WizardStep>
                {
                    new WizardStep(new ViewModel.CALDADORWizardNetworkRepoPageViewModel(_repoModel, true), typeof(View.CALDADORWizardNetworkRepoPageView)),
                    new WizardStep(new ViewModel.CALDADORWizardSearchPageViewModel(_searchModel), typeof(View.CALDADORWizardSearchPageView)),
                    new WizardStep(new ViewModel.CALDADORWizardRunProcessPageViewModel(_runProcessModel, this), typeof(View.CALDADORWizardRunProcessPageView)),
                };
                _repoModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            // Expects at least one step; an empty array throws IndexOutOfRangeException instead of
            // returning false.
            if(BuiltInConstant.Convert(steps[0].Type) == CALDADORBuiltInStep.StartWorkflowOnSearch)
            {
                // The array goes to all four models, including the workflow, before the length is
                // checked. A matching definition with extra steps is therefore loaded but still
                // returns false.
                _repoModel.AssociatedSteps = steps;
                _searchModel.AssociatedSteps = steps;
                _runProcessModel.AssociatedSteps = steps;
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
                Type = BuiltInConstant.Convert(CALDADORBuiltInStep.StartWorkflowOnSearch),
            };
            // Cloud is saved as "True" and every other repository type as "False".
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFRepositoryType,
                Value = Convert.ToString(_repoModel.RepositoryType == CALDADORRepositoryType.Cloud),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFServer,
                Value = _repoModel.ServerName.Name,
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFPort,
                Value = Convert.ToString(_repoModel.ServerName.Port),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFRepository,
                Value = _repoModel.Repository,
            });

            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.UseSSL,
                Value = Convert.ToString(_repoModel.UseSSL),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.WindowsAuth,
                Value = Convert.ToString(_repoModel.WindowsUser),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFDSAuth,
                Value = Convert.ToString(_repoModel.LFDSUser),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFDSAddress,
                Value = Convert.ToString(_repoModel.LFDSAddress),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFDSRealm,
                Value = Convert.ToString(_repoModel.LFDSRealm),
            });

            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFQuery,
                Value = _searchModel.Query,
            });

            // The workflow data follows the query. SelectedWorkflow must be set, or reading its
            // Name throws NullReferenceException.
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.WorkflowUrl,
                Value = _runProcessModel.Workflow.Url,
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.WorkflowName,
                Value = _runProcessModel.Workflow.SelectedWorkflow.Name,
            });
            // The enum is written as its integer value, not its name, so a reader must cast the
            // number back.
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.StartingEntryOrigin,
                Value = Convert.ToString((int)_runProcessModel.Workflow.StartingEntryOrigin),
            });
            // Each mapping becomes its own child element in stepDef.Elements. With no mappings,
            // the step has attributes only.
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
                // A single-value parameter gets exactly one value attribute, taken from ParaValue.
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
                    // A multi-value parameter repeats the same attribute name once per list entry.
                    // For example, three values give an element with five attributes: name, the
                    // "True" flag and three values. An empty list leaves only name and flag.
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
            // Disposes the workflow model this object created. Later use of it after Close is not
            // supported by this class.
            _runProcessModel.Workflow.Dispose();
        }

        public Window GetParentWindow()
        {
            // Throws NullReferenceException if the wizard steps have not been built. It returns
            // the owner of the first page's context.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            // The handle is IntPtr.Zero until the owner window has a native handle.
            WindowInteropHelper helper = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            return helper.Handle;
        }
    }
}
