/*
 * Drives a three-page wizard (repository login, search, run process) for an open-client step, and
 * converts between those pages' models and step definitions. One NetworkRepositoryModel is shared
 * by the login page, the SearchModel and the RunProcessModel, so connection details entered once
 * reach all three. Loading goes through CheckLFCStepCompatibilityInternal, which seeds the models
 * from an existing step array. Saving goes through ToLFCStepDefInternal, which rebuilds the step
 * and lets the run-process model extend it. The parent-window methods read the first page's owner,
 * so GetWizardStepsInternal must run before them.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;

namespace Obnevio.Connector.Wizard.Model
{
    internal class OpenClientStepModel : StepModelBase, IParentWindowProvider
    {
        /// <summary>
        /// Attribute names whose loaded values are kept and written back over the generated values;
        /// matched ignoring case.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>() { BuiltInConstant.ShowInNewWindow, BuiltInConstant.OpenIfOneResult, BuiltInConstant.ShowSearchPane, BuiltInConstant.TimeOut };
        private List<WizardStep> _steps;
        private NetworkRepositoryModel _loginModel;
        private SearchModel _searchModel;
        private IApplicationOptionProvider _appOptionProvider;
        private RunProcessModel _runProcessModel;
        /// <summary>
        /// Null until a compatible step array is loaded; rebuilt on each such load.
        /// </summary>
        private List<LFCAttributeDef> _customizedAttributes;

        public OpenClientStepModel(ITokenProvider tokenProvider, IApplicationOptionProvider appOptionProvider)
        {
            _loginModel = new NetworkRepositoryModel(true, true, true);
            _searchModel = new SearchModel(_loginModel, tokenProvider, false);
            _appOptionProvider = appOptionProvider;
            _runProcessModel = new RunProcessModel(tokenProvider, _loginModel, appOptionProvider, false);
        }

        public IBusinessProcessProvider GetBusinessProcessProvider()
        {
            return _loginModel;
        }

        /// <summary>
        /// Builds the page list once and reuses it, so each page keeps its view model across calls.
        /// </summary>
        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(new LFCWizardNetworkRepoPageViewModel(_loginModel, true), typeof(LFCWizardNetworkRepoPageView)),
                    new WizardStep(new LFCWizardSearchPageViewModel(_searchModel, _appOptionProvider), typeof(LFCWizardSearchPageView)),
                    new WizardStep(new LFCWizardRunProcessPageViewModel(_runProcessModel, this), typeof(LFCWizardRunProcessPageView))
                };
                // Lets the login model ask this instance for the owner window; set only when the
                // pages are first built.
                _loginModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // An empty array cannot hold the open-client step, so it is rejected before steps[0]
            // is read.
            if (steps.Length == 0)
            {
                return false;
            }

            // Only the first step must be the open-client step; the whole array is then judged by
            // the run-process model at the end.
            if (BuiltInConstant.Convert(steps[0].Type) == LFCBuiltInStep.OpenLFClient)
            {
                _loginModel.AssociatedSteps = steps;
                _searchModel.AssociatedSteps = steps;
                _customizedAttributes = new List<LFCAttributeDef>();
                foreach (LFCAttributeDef attr in steps[0].Attributes)
                {
                    if (CustomizeAttributeNames.Exists(r => string.Equals(attr.Name, r, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        _customizedAttributes.Add(attr);
                    }
                }
            }
            else
            {
                return false;
            }
            return _runProcessModel.CheckCALDADORStepCompatibilityInternal(steps);
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef originalStep = new LFCStepDef() { Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenLFClient) };
            // Convert.ToString(bool) yields "True" or "False", so this stores "True" only for a
            // cloud repository.
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFRepositoryType, Value = Convert.ToString(_loginModel.RepositoryType == LFCRepositoryType.Cloud) });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFServer, Value = _loginModel.ServerName.Name });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFPort, Value = Convert.ToString(_loginModel.ServerName.Port) });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFRepository, Value = _loginModel.Repository });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WindowsAuth, Value = Convert.ToString(_loginModel.WindowsUser) });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDSAuth, Value = Convert.ToString(_loginModel.LFDSUser) });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDSAddress, Value = Convert.ToString(_loginModel.LFDSAddress) });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFDSRealm, Value = Convert.ToString(_loginModel.LFDSRealm) });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFQuery, Value = _searchModel.Query });
            originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.UseSSL, Value = Convert.ToString(_loginModel.UseSSL) });
            
            // When a process runs after opening, results are fetched eagerly and auto-opening a
            // single result is turned off.
            if (_runProcessModel.AppOptions.RunProcess)
            {
                originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.EagerlyRetrieveResults, Value = Convert.ToString(true) });
                originalStep.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.OpenIfOneResult, Value = Convert.ToString(false) });
            }
            if (_customizedAttributes != null)
            {
                // Applied last so loaded values win: a loaded OpenIfOneResult of "True" replaces
                // the "False" added above, because the same-named entry is removed first.
                foreach (var attr in _customizedAttributes)
                {
                    originalStep.Attributes.RemoveAll(a => string.Equals(attr.Name, a.Name, StringComparison.OrdinalIgnoreCase));
                    originalStep.Attributes.Add(attr);
                }
            }

            // The run-process model receives the single open-client step and returns the full
            // array to save, which may hold more steps.
            LFCStepDef[] assocatedSteps = _runProcessModel.ToCALDADORStepDef(new LFCStepDef[] { originalStep });

            return assocatedSteps;
        }

        public override void Close()
        {
            // Disposes the run-process model, which this instance created in its constructor.
            _runProcessModel.Dispose();
            base.Close();
        }

        public Window GetParentWindow()
        {
            // Throws NullReferenceException while _steps is still null, so call only after the
            // pages have been built.
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            // WindowInteropHelper.Handle is IntPtr.Zero if the owner window's native handle has
            // not been created yet.
            var wih = new WindowInteropHelper(_steps[0].ViewModel.Context.Owner);
            return wih.Handle;
        }
    }
}
