/*
 * A public contract for hosts that report whether a given token model exists.
 */
namespace Obnevio.Connector.Wizard.Model;

public interface ITokenBuilderHost
{
    bool DoesTokenExist(TokenBuilderModel token);
}
