/*
 * Holds the target application model as a property that can be read and set.
 */
namespace Obnevio.Connector.Wizard.Model;

interface ITargetApplicationProvider
{
    TargetApplicationModel TargetApplication { get; set; }
}
