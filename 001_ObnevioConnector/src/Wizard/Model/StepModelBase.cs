/*
 * Gives every wizard step model a fixed public surface (pages, step-definition export,
 * compatibility check) that forwards to protected abstract hooks each subclass implements, plus
 * Close and Reset hooks that do nothing unless overridden.
 */
using Obnevio.Connector.Models;
using Obnevio.Connector.Wpf;
using System.Collections.Generic;

namespace Obnevio.Connector.Wizard.Model
{
    internal abstract class StepModelBase : LFCNotifyPropertyChangedBase
    {
        protected abstract List<WizardStep> GetWizardStepsInternal();

        protected abstract LFCStepDef[] ToLFCStepDefInternal();

        protected abstract bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps);

        public virtual void Close()
        {
        }

        public virtual void Reset()
        {
        }

        public List<WizardStep> GetWizardSteps()
        {
            return GetWizardStepsInternal();
        }

        public LFCStepDef[] ToLFCStepDef()
        {
            return ToLFCStepDefInternal();
        }

        /// <summary>
        /// Forwards unchanged; any check on steps, such as rejecting an empty array, is up to the
        /// subclass.
        /// </summary>
        public bool CheckLFCStepCompatibility(LFCStepDef[] steps)
        {
            return CheckLFCStepCompatibilityInternal(steps);
        }
    }
}
