using System.Collections.Generic;
using System.Xml;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wizard.View;
using Obnevio.Connector.Wizard.ViewModel;

namespace Obnevio.Connector.Wizard.Model
{
    internal class OpenWebAppStepModel : StepModelBase
    {
        private List<WizardStep> _steps;
        private WebAppModel _webAppModel;

        public OpenWebAppStepModel(ITokenProvider tokenProvider)
        {
            _webAppModel = new WebAppModel(tokenProvider);
        }

        /// <summary>
        /// Gets all wizard steps used by this model.
        /// </summary>
        protected override List<WizardStep> GetWizardStepsInternal()
        {
            // Built once and reused, so the page's view model keeps working on the same
            // WebAppModel.
            return _steps ?? (_steps = new List<WizardStep>
            {
                new WizardStep(new LFCWizardWebAppPageViewModel(_webAppModel), typeof(LFCWizardWebAppPageView)),
            });
        }

        /// <summary>
        /// Checks if the lfc is comatible with this model.
        /// </summary>
        /// <param name="steps">The lfc to check.</param>
        /// <returns>True if the lfc is compatible with this model; Otherwise, false.</returns>
        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // Compatible only when there is exactly one step and it is OpenWebApp. AssociatedSteps
            // is recorded as soon as the first step matches, even when the count check then fails.
            if (steps.Length == 0)
            {
                return false;
            }
            //check the type of the action handler
            if (BuiltInConstant.Convert(steps[0].Type) == LFCBuiltInStep.OpenWebApp)
            {
                _webAppModel.AssociatedSteps = steps;
            }
            else
            {
                return false;
            }

            return (steps.Length == 1);
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef builtInAction = new LFCStepDef { Type = BuiltInConstant.Convert(LFCBuiltInStep.OpenWebApp) };

            // Url property
            builtInAction.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.WebUrl, Value = _webAppModel.WebUrl });
            // XmlConvert writes "true" or "false", which Convert.ToBoolean in
            // WebAppModel.InitializeFromStep reads back.
            builtInAction.Attributes.Add(new LFCAttributeDef { Name = BuiltInConstant.EnableEncodeUrl, Value = XmlConvert.ToString(_webAppModel.EnableEncode) });

            return new[] { builtInAction };
        }
    }
}
