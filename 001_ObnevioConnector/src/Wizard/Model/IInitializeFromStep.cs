namespace Obnevio.Connector.Wizard.Model;

using Obnevio.Connector.Models;

interface IInitializeFromStep
{
    /// <summary>
    /// Null until steps have been assigned.
    /// </summary>
    CALDADORStepDef[]? AssociatedSteps { get; set; }

    /// <summary>
    /// Initializes this view model from step.
    /// </summary>
    bool InitializeFromStep(CALDADORStepDef[] steps);
}
