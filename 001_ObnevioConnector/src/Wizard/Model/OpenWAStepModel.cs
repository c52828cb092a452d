/*
 * Builds a three-page wizard (web-access repository, search, run process) and converts between
 * those pages and a step definition of type OpenWAUrl. The pages edit the same repository, search
 * and run-process models that ToLFCStepDefInternal later reads, so the saved step always reflects
 * what the pages hold. CheckLFCStepCompatibilityInternal loads an existing step back into those
 * models and keeps its timeout attribute for re-saving. The class also acts as the repository
 * model's credential loader and parent-window source. LoadCredential, GetParentWindow and
 * GetParentWindowHandle index the first page, so GetWizardStepsInternal must run before any of
 * them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Opens the web-access search page of a repository with a query and an optional process run.
    /// Pages: web-access repository, search, run process.
    /// </summary>
    internal class OpenWAStepModel : StepModelBase, ILoadCredential, IParentWindowProvider
    {
        /// <summary>
        /// Only attributes with these names are carried over from a loaded step and written back
        /// unchanged.
        /// </summary>
        private static readonly List<string> CustomizeAttributeNames = new List<string>() { BuiltInConstant.TimeOut };
        private List<WizardStep> _steps;
        private readonly WARepositoryModel _waModel;
        private readonly SearchModel _searchModel;
        private readonly IApplicationOptionProvider _appOptionProvider;
        private readonly RunProcessModel _runProcessModel;
        /// <summary>
        /// Null until a compatible step has been checked; after that it holds that step's matching
        /// attributes for ToLFCStepDefInternal to append.
        /// </summary>
        private List<LFCAttributeDef> _customizedAttributes;

        public OpenWAStepModel(ITokenProvider tokenProvider, IApplicationOptionProvider appOptionProvider)
        {
            // Passing this as owner makes the repository's sign-in prompt go through
            // LoadCredential; a null url makes the client address come from Server and UseSSL.
            _waModel = new WARepositoryModel(WARepositoryFlags.CheckWebAccessAPI, this, null);
            _waModel.UseNewSearchSyntax = true;
            // False means no query is required, so the search page stays valid with an empty
            // query.
            _searchModel = new SearchModel(_waModel, tokenProvider, false);
            _appOptionProvider = appOptionProvider;
            _runProcessModel = new RunProcessModel(tokenProvider, null, appOptionProvider, false);
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(new LFCWizardWARepoPageViewModel(_waModel), typeof(LFCWizardWARepoPageView)),
                    new WizardStep(new LFCWizardSearchPageViewModel(_searchModel, _appOptionProvider), typeof(LFCWizardSearchPageView)),
                    new WizardStep(new LFCWizardRunProcessPageViewModel(_runProcessModel, this), typeof(LFCWizardRunProcessPageView)),
                };
                // The repository model shows load errors over the parent window, so it gets its
                // window provider only once the pages, and with them the owner window, exist.
                _waModel.ParentWndProvider = this;
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // The first step must be an OpenWAUrl step; later steps may follow and are left for
            // the run-process model to judge.
            if (steps.Length == 0 || BuiltInConstant.Convert(steps[0].Type) != LFCBuiltInStep.OpenWAUrl)
                return false;
            _waModel.AssociatedSteps = steps;
            _searchModel.AssociatedSteps = steps;
            // Names match case-insensitively, so an attribute whose name differs from
            // BuiltInConstant.TimeOut only in letter case is still kept.
            _customizedAttributes = steps[0].Attributes.FindAll(a => CustomizeAttributeNames.Exists(r => string.Equals(a.Name, r, StringComparison.InvariantCultureIgnoreCase)));
            // The run-process model checks the whole array, and its answer becomes the result.
            return _runProcessModel.CheckCALDADORStepCompatibilityInternal(steps);
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef() { Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenWAUrl) };
            // The search address ends in a {0} placeholder that takes the escaped query.
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.Url, Value = _waModel.GetWASearchUrl() });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFQuery, Value = _searchModel.Query });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WebAccessUrl, Value = _waModel.GetWAConnectorIntegrationService() });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFRepository, Value = _waModel.Repository });
            // Convert.ToString gives "True" or "False", which WARepositoryModel.InitializeFromStep
            // reads back with Convert.ToBoolean.
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.WindowsAuth, Value = Convert.ToString(_waModel.UseWindowsAuthentication) });
            if (_customizedAttributes != null)
                step.Attributes.AddRange(_customizedAttributes);
            // The run-process model builds the final array from this single step.
            return _runProcessModel.ToCALDADORStepDef(new LFCStepDef[] { step });
        }

        public override void Close()
        {
            // The run-process model is disposed before the base class closes the step.
            _runProcessModel.Dispose();
            base.Close();
        }

        /// <summary>
        /// Asks for the user and password of the repository.
        /// </summary>
        public bool LoadCredential()
        {
            // The prompt is owned by the first page's window, which exists only after
            // GetWizardStepsInternal has run.
            return _waModel.AskForCredential(_steps[0].ViewModel.Context.Owner);
        }

        public Window GetParentWindow()
        {
            return _steps[0].ViewModel.Context.Owner;
        }

        public IntPtr GetParentWindowHandle()
        {
            // The handle is taken from the same owner window, so error boxes shown through it stay
            // in front of the wizard.
            return new WindowInteropHelper(_steps[0].ViewModel.Context.Owner).Handle;
        }
    }
}
