/*
 * Lists a token's value types, String at 0 (the default) through Long at 6.
 */
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Models
{
    public enum LFCTokenType
    {
        String,
        DateTime,
        Date,
        Time,
        Number,
        Integer,
        Long,
    }
}
