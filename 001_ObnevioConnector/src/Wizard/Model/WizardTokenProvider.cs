/*
 * Wraps another token provider and, before returning its tokens, adds live values from a token
 * value provider to the sample values of each token. The tree is walked recursively through
 * Children. Commands and input boxes are skipped together with everything beneath them. Only
 * tokens whose sample value is a List<object> are filled in, and the same list objects returned by
 * the inner provider are changed in place.
 */
using Obnevio.Connector.Token;
using System.Collections.Generic;

namespace Obnevio.Connector.Wizard.Model
{
    class WizardTokenProvider : ITokenProvider
    {
        private ITokenProvider _tokenProvider;
        private ITokenValueProvider _tokenValProvider;
        public WizardTokenProvider(ITokenProvider tokenProvider, ITokenValueProvider tokenValProvider)
        {
            _tokenProvider = tokenProvider;
            _tokenValProvider = tokenValProvider;
        }
        public ICollection<LFCTokenItem> GetTokens()
        {
            // The inner provider's collection must be a List<LFCTokenItem>, because UpdateTokens
            // iterates the cast result directly.
            var tokens = _tokenProvider.GetTokens() as List<LFCTokenItem>;
            UpdateTokens(tokens);
            return tokens;
        }
        public ICollection<LFCTokenItem> GetLeafTokens()
        {
            var tokens = _tokenProvider.GetLeafTokens() as List<LFCTokenItem>;
            UpdateTokens(tokens);
            return tokens;
        }

        private void UpdateTokens(List<LFCTokenItem> tokens)
        {
            foreach (var tokenItem in tokens)
            {
                UpdateTokenRecursive(tokenItem);
            }
        }

        private void UpdateTokenRecursive(LFCTokenItem tokenItem)
        {
            if (tokenItem == null)
            {
                return;
            }
            // Returning here also skips the children of commands and input boxes.
            if (tokenItem.IsCommand || tokenItem.IsInputBox) return;
            tokenItem.TokenSampleValue = this.UpdateTokenValue(tokenItem);
            if (tokenItem.Children != null)
            {
                foreach (var childItem in tokenItem.Children)
                {
                    UpdateTokenRecursive(childItem);
                }
            }
        }

        private object UpdateTokenValue(LFCTokenItem item)
        {
            // Any other kind of sample value is returned unchanged. A list receives the looked-up
            // value appended, and a list value is added item by item instead of as one nested
            // entry.
            var tokenSampleValueList = item.TokenSampleValue as List<object>;
            if (tokenSampleValueList != null)
            {
                if (_tokenValProvider.TryGetTokenValue(GetTokenName(item.ValueName), out var tokenValue))
                {
                    if (tokenValue is List<object> tokenValList)
                    {
                        tokenSampleValueList.AddRange(tokenValList);
                    }
                    else
                    {
                        tokenSampleValueList.Add(tokenValue);
                    }
                }
                return tokenSampleValueList;
            }
            return item.TokenSampleValue;

        }

        private string GetTokenName(string tokenValueName)
        {
            // Strips the "%(" prefix and ")" suffix, so "%(Invoice)" gives "Invoice". The name
            // must be at least three characters long.
            return tokenValueName.Substring(2, tokenValueName.Length - 3);
        }


    }
}
