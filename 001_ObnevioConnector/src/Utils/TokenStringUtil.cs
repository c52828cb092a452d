using System;
using System.Collections.Generic;
using System.Text;
using Obnevio.Connector.Service;
using Obnevio.Connector.Token;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Token substitution into URLs: the values of the tokens are URL-encoded, the text around
    /// them is kept as written.
    /// </summary>
    internal static class TokenStringUtil
    {
        public static string EncodeTokenUrl(string url, TokenUtility tokenUtility)
        {
            return EncodeTokenUrl(url, tokenUtility.TokenSubstituter);
        }

        /// <summary>
        /// "http://h/q?name=%(Name)" with Name = "a b&amp;c" gives "http://h/q?name=a%20b%26c".
        /// Tokens that cannot be replaced stay as they are.
        /// </summary>
        public static string EncodeTokenUrl(string url, LFCTokenSubstituter tokenSubstituter)
        {
            using (LFOfflineLocale locale = new LFOfflineLocale())
            {
                // The first pass finds the replaceable tokens and their places in the input after
                // preprocessing; each is then replaced alone, and only its value is encoded.
                tokenSubstituter.SubstituteTokens(url, null, locale, out IList<KeyValuePair<string, int>> tokens, out string input);
                StringBuilder result = new StringBuilder(input.Length);
                int last = 0;
                foreach (KeyValuePair<string, int> token in tokens)
                {
                    result.Append(tokenSubstituter.SubstituteTokens(input.Substring(last, token.Value - last), locale, false));
                    result.Append(Uri.EscapeDataString(tokenSubstituter.SubstituteTokens(token.Key, locale, false)));
                    last = token.Value + token.Key.Length;
                }
                result.Append(tokenSubstituter.SubstituteTokens(input.Substring(last), locale, false));
                return result.ToString();
            }
        }
    }
}
