/*
 * Internal list of entry token kinds, Name at 0 through Template at 6.
 */
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Token
{
    internal enum LFCEntryTokenType
    {
        Name,
        Id,
        Path,
        Volume,
        Creator,
        Owner,
        Template
    }
}
