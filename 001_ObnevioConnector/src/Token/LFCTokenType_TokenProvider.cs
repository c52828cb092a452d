/*
 * Contracts for listing tokens, all or leaves only, and for a Try-style lookup of one token's
 * value as object.
 */
using System;
using System.Collections.Generic;

namespace Obnevio.Connector.Token
{
    internal interface ITokenProvider
    {
        ICollection<LFCTokenItem> GetTokens();
        ICollection<LFCTokenItem> GetLeafTokens();
    }

    internal interface ITokenValueProvider
    {
        bool TryGetTokenValue(String tokenName, out object tokenValue);
    }
}
