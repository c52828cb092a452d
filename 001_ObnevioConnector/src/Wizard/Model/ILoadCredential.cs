/*
 * A single-method contract for loading a credential, with the outcome reported as a bool.
 */
namespace Obnevio.Connector.Wizard.Model;


interface ILoadCredential
{
    bool LoadCredential();
}
