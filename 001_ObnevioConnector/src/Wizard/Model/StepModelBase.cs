using Obnevio.Connector.Models;
using Obnevio.Connector.Wpf;
using System.Collections.Generic;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Base for wizard step models. The public methods forward to the protected abstract ones, and
    /// Close and Reset do nothing unless overridden.
    /// </summary>
    internal abstract class StepModelBase : LFCNotifyPropertyChangedBase
    {
        protected abstract List<WizardStep> GetWizardStepsInternal();

        // Step models override one name of each pair; the other forwards to it.
        protected virtual LFCStepDef[] ToLFCStepDefInternal() => ToCALDADORStepDefInternal();

        protected virtual CALDADORStepDef[] ToCALDADORStepDefInternal() => ToLFCStepDefInternal();

        protected virtual bool CheckLFCStepCompatibilityInternal(LFCStepDef[] steps) => CheckCALDADORStepCompatibilityInternal(steps);

        protected virtual bool CheckCALDADORStepCompatibilityInternal(CALDADORStepDef[] steps) => CheckLFCStepCompatibilityInternal(steps);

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

        public bool CheckLFCStepCompatibility(LFCStepDef[] steps)
        {
            return CheckLFCStepCompatibilityInternal(steps);
        }

        public CALDADORStepDef[] ToCALDADORStepDef() => ToLFCStepDef();

        public bool CheckCALDADORStepCompatibility(CALDADORStepDef[] steps) => CheckLFCStepCompatibility(steps);
    }
}
