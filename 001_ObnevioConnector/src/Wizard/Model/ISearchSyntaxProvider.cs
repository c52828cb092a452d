/*
 * Exposes one read-only flag that tells whether the new search syntax applies.
 */
namespace Obnevio.Connector.Wizard.Model;

interface ISearchSyntaxProvider
{
    bool UseNewSearchSyntax { get; }
}
