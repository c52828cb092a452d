/*
 * Parser states for a formula, with Normal at 0 and the default, and an entry token resolver
 * contract giving a group id, system tokens and field tokens.
 */
using System.Collections.Generic;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Token
{
    internal enum FormulaParseState
    {
        Normal,
        Index,
        Argument,
        ArgumentBegin,
        ArgumentWithAsterisk,
        Asterisk
    }

    internal interface ILFCEntryTokenResolver
    {
        string GetGroupId();
        ICollection<LFCTokenValue> GetSystemTokens();
        ICollection<LFCTokenValue> GetFieldTokens();
    }
}
