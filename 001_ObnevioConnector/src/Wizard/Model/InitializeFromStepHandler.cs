/*
 * Runs a model's pending restore from saved steps once, clearing them afterwards.
 */
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Wizard.Model
{
    class InitializeFromStepHandler
    {
        public static bool Initialize(IInitializeFromStep step)
        {
            if (step.AssociatedSteps != null)
            {
                bool returnValue = step.InitializeFromStep(step.AssociatedSteps);
                // Cleared so later calls return false instead of restoring again.
                step.AssociatedSteps = null;

                return returnValue;
            }

            else return false;
        }
    }
}
