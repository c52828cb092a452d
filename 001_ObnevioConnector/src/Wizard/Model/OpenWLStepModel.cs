/*
 * Builds a two-page wizard (public web repository, then search) and converts between those pages
 * and a single OpenWLUrl step. Both pages edit the repository and search models that
 * ToLFCStepDefInternal reads. That method writes the database's search page address and the query
 * as the step's attributes. A loaded step is accepted only when it is the only step and has this
 * type.
 */
using System.Collections.Generic;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Opens the search page of a public web repository with a query. Pages: web repository
    /// (address and database id), search.
    /// </summary>
    internal class OpenWLStepModel : StepModelBase
    {
        private List<WizardStep> _steps;
        private readonly WLRepositoryModel _wlModel;
        private readonly SearchModel _searchModel;

        public OpenWLStepModel(ITokenProvider tokenProvider)
        {
            _wlModel = new WLRepositoryModel();
            // False means the query is optional, so the search page is valid when it is empty.
            _searchModel = new SearchModel(_wlModel, tokenProvider, false);
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>()
                {
                    new WizardStep(new LFCWizardWLRepoPageViewModel(_wlModel), typeof(LFCWizardWLRepoPageView)),
                    new WizardStep(new LFCWizardSearchPageViewModel(_searchModel), typeof(LFCWizardSearchPageView)),
                };
            }
            return _steps;
        }

        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // Exactly one step is accepted; an array with additional steps is rejected.
            if (steps.Length != 1 || BuiltInConstant.Convert(steps[0].Type) != LFCBuiltInStep.OpenWLUrl)
                return false;
            // Both models get the steps so they can fill their pages from them.
            _wlModel.AssociatedSteps = steps;
            _searchModel.AssociatedSteps = steps;
            return true;
        }

        /// <summary>
        /// The search page of the database; the step appends the query as its search command.
        /// </summary>
        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef() { Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenWLUrl) };
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.Url, Value = string.Format("{0}/search.aspx?dbid={1}", (_wlModel.Url ?? "").TrimEnd('/'), _wlModel.DBID) });
            step.Attributes.Add(new LFCAttributeDef() { Name = BuiltInConstant.LFQuery, Value = _searchModel.Query });
            return new LFCStepDef[] { step };
        }
    }
}
