/*
 * Lets an implementer answer whether a given write mapping's control exists.
 */
namespace Obnevio.Connector.Wizard.Model;

interface IControlBuilderHost
{
    bool DoesControlExist(WriteMappingModel token);
}
