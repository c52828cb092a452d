/*
 * Two scopes, Personal at 0 as the default and AllUsers at 1.
 */
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Wizard.Model
{
    public enum ApplicationScope { Personal, AllUsers }
}
