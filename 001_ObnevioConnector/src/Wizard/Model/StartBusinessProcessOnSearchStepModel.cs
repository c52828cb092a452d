/*
 * Builds one step definition that signs in to a repository, runs a search and then starts a
 * business process on the results. The constructor passes a single NetworkRepositoryModel to both
 * the SearchModel and the RunProcessModel, so the connection chosen on the first wizard page is
 * the one the later pages work with. CheckLFCStepCompatibilityInternal loads an existing step
 * definition into those models, and ToLFCStepDefInternal writes their current values back out as a
 * single step. GetWizardStepsInternal must run before either parent-window method, because both
 * read the first wizard step.
 */
using Obnevio.Connector.Models;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Wizard.Model
{
    internal class StartBusinessProcessOnSearchStepModel : StepModelBase, IParentWindowProvider
    {
        private List<WizardStep> _steps;
        private NetworkRepositoryModel _loginModel;
        private SearchModel _searchModel;
        private RunProcessModel _runProcessModel;
        
        public StartBusinessProcessOnSearchStepModel(Token.ITokenProvider tokenProvider, IApplicationOptionProvider appOptions) : base()
        {
            _loginModel = new NetworkRepositoryModel(true, true, true);
            _searchModel = new SearchModel(_loginModel, tokenProvider);
            _runProcessModel = new RunProcessModel(tokenProvider, _loginModel, appOptions, true);
            // Setting RunProcess on the shared options object happens as soon as this model is
            // constructed, before any page is shown.
            appOptions.RunProcess = true;
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            // The list is built once and cached, so repeated calls return the same page view
            // models bound to the same three models.
            if (_steps == null)
            { 
                _steps = new List<WizardStep>
                {
                    new WizardStep(new ViewModel.CALDADORWizardNetworkRepoPageViewModel(_loginModel, true), typeof(View.CALDADORWizardNetworkRepoPageView)),
                    new WizardStep(new ViewModel.CALDADORWizardSearchPageViewModel(_searchModel), typeof(View.CALDADORWizardSearchPageView)),
                    new WizardStep(new ViewModel.CALDADORWizardRunProcessPageViewModel(_runProcessModel, this), typeof(View.CALDADORWizardRunProcessPageView)),
                };
                // Registered only after _steps exists, because GetParentWindow reads _steps[0]
                // when the login model asks for an owner window.
                _loginModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(CALDADORStepDef[] steps)
        {
            // Expects at least one step; an empty array throws IndexOutOfRangeException here
            // instead of returning false.
            if (BuiltInConstant.Convert(steps[0].Type) == CALDADORBuiltInStep.StartBusinessProcessOnSearch)
            {
                // Every model, including the business process, receives the whole array. This
                // happens before the length test, so a matching array with extra steps is still
                // loaded but reported as incompatible.
                _loginModel.AssociatedSteps = steps;
                _searchModel.AssociatedSteps = steps;
                _runProcessModel.AssociatedSteps = steps;
                _runProcessModel.BusinessProcess.AssociatedSteps = steps;
            }
            else
            {
                return false;
            }
            // Only a single-step definition is accepted. For example, one
            // StartBusinessProcessOnSearch step gives true, and the same step followed by any
            // other step gives false.
            return steps.Length == 1;
        }

        protected override CALDADORStepDef[] ToLFCStepDefInternal()
        {
            CALDADORStepDef stepDef = new CALDADORStepDef
            {
                Type = BuiltInConstant.Convert(CALDADORBuiltInStep.StartBusinessProcessOnSearch),
            };
            // The repository type is stored as a boolean string: Cloud becomes "True" and every
            // other type becomes "False".
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFRepositoryType,
                Value = Convert.ToString(_loginModel.RepositoryType == CALDADORRepositoryType.Cloud),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFServer,
                Value = _loginModel.ServerName.Name,
            });
            // The name and port both come from ServerName, so a null ServerName throws on the line
            // above.
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFPort,
                Value = Convert.ToString(_loginModel.ServerName.Port),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFRepository,
                Value = _loginModel.Repository,
            });

            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.UseSSL,
                Value = Convert.ToString(_loginModel.UseSSL),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.WindowsAuth,
                Value = Convert.ToString(_loginModel.WindowsUser),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFDSAuth,
                Value = Convert.ToString(_loginModel.LFDSUser),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFDSAddress,
                Value = Convert.ToString(_loginModel.LFDSAddress),
            });
            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFDSRealm,
                Value = Convert.ToString(_loginModel.LFDSRealm),
            });

            stepDef.Attributes.Add(new CALDADORAttributeDef
            {
                Name = BuiltInConstant.LFQuery,
                Value = _searchModel.Query,
            });

            // The business process model receives the partly built stepDef last, so anything it
            // writes comes after the connection and query attributes.
            _runProcessModel.BusinessProcess.ToLFCStep(stepDef);
            return new CALDADORStepDef[]
            {
                stepDef,
            };
        }

        public Window GetParentWindow()
        {
            // Throws NullReferenceException if called before GetWizardStepsInternal has filled
            // _steps. The owner of the first page's context is used as the wizard's window.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            WindowInteropHelper helper = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            // WindowInteropHelper.Handle is IntPtr.Zero while the owner window has no native
            // handle yet.
            return helper.Handle;
        }
    }
}
