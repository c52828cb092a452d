/*
 * Wraps a single-page wizard for a step that runs an external program. The page edits an
 * ExternalAppModel. Loading copies the program and arguments attributes from the first step into
 * that model, and saving writes them back as one execute-program step.
 */
namespace Obnevio.Connector.Wizard.Model
{
    using System;
    using System.Collections.Generic;
    using Obnevio.Connector.Models;
    using Obnevio.Connector.Token;
    using Obnevio.Connector.Wizard.View;
    using Obnevio.Connector.Wizard.ViewModel;

    internal class RunAppStepModel : StepModelBase
    {
        /// <summary>
        /// Created on the first request and reused afterwards, so the page keeps one view model.
        /// </summary>
        private List<WizardStep> _steps;
        private ExternalAppModel _externalAppModel;

        public RunAppStepModel(ITokenProvider tokenProvider)
        {
            _externalAppModel = new ExternalAppModel(tokenProvider);
        }

        protected override List<WizardStep> GetWizardStepsInternal()
        {
            if (_steps == null)
            {
                _steps = new List<WizardStep>();
                _steps.Add(new WizardStep(new LFCWizardRunAppPageViewModel(_externalAppModel), typeof(LFCWizardRunAppPageView)));
            }
            return _steps;
        }


        protected override bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps)
        {
            // Needs at least one step, since steps[0] is read. The result is true whenever reading
            // succeeds, and attributes other than program and arguments are skipped.
            LFCStepDef step = steps[0];
            foreach (LFCAttributeDef attr in step.Attributes)
            {
                // Names are compared with exact, case-sensitive string equality, unlike the
                // case-insensitive match in the scanning step model. A later duplicate attribute
                // overwrites an earlier one.
                if (attr.Name == BuiltInConstant.Program)
                {
                    _externalAppModel.AppPath = attr.Value;
                } 
                else if (attr.Name == BuiltInConstant.Arguments)
                {
                    _externalAppModel.Arguments = attr.Value;
                }
            }
            return true;
        }

        protected override LFCStepDef[] ToLFCStepDefInternal()
        {
            LFCStepDef step = new LFCStepDef()
            {
                Type = BuiltInConstant.Convert(LFCBuiltInStep.ExecuteProgram)
            };
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.Program,
                Value = _externalAppModel.AppPath
            });
            // Null arguments are saved as an empty string, so the arguments attribute always has a
            // non-null value. The program path is written as it stands, even when null.
            step.Attributes.Add(new LFCAttributeDef()
            {
                Name = BuiltInConstant.Arguments,
                Value = _externalAppModel.Arguments == null ? string.Empty : _externalAppModel.Arguments
            });
            return new LFCStepDef[] { step };
        }
    }
}
