/*
 * Read-only record that pairs a built-in step with a window token and an optional string value;
 * all three are set only by the constructor, and the value defaults to null.
 */
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Service
{
    public class CALDADORWindowTokenItem
    {
        public CALDADORBuiltInStep Step { get; private set; }
        public CALDADORWindowToken Token { get; private set; }
        public string Value { get; private set; }

        public CALDADORWindowTokenItem(CALDADORBuiltInStep step, CALDADORWindowToken token, string value = null)
        {
            Step = step;
            Token = token;
            Value = value;
        }
    }
}
