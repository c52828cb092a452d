using System;
using System.Collections.Generic;
using System.Globalization;
using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.RepositoryAccess.Common;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Substitutes the tokens of a flow and the system tokens in text. A flow token "%(X)" takes
    /// the values of the context's token "%(X)" (or "X", as given on the command line), after the
    /// deferred work that reads it has run.
    /// </summary>
    public sealed class TokenUtility
    {
        private readonly FlowContext _context;
        private bool _substituteTokenIfTypeIsNotString = true;

        /// <param name="skipSearch">The text is itself a search query: only the date and time system
        /// tokens are known, the entry tokens are left for the search.</param>
        /// <param name="enableEscape">'%' in token values is doubled, and "%%" in the text stays.</param>
        public TokenUtility(FlowContext context, bool skipSearch = false, bool enableEscape = false)
        {
            _context = context;
            TokenSubstituter = new LFCTokenSubstituter();
            if (skipSearch)
                TokenSubstituter.RegisterSystemDateTimeTokens();
            else
                TokenSubstituter.RegisterSystemTokens();
            if (enableEscape)
            {
                TokenSubstituter.WillEscapeOutput = true;
                TokenSubstituter.EscapeChars = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("%", "%%") };
            }
            // Registered as well as looked up, so that LFCReStr formulas can count their values.
            foreach (string name in context.GetAllTokenNames())
            {
                bool percent = name.StartsWith("%(") && name.EndsWith(")");
                TokenSubstituter.RegisterToken(FlowTokenDefinition(percent ? name.Substring(2, name.Length - 3) : name));
            }
            TokenSubstituter.OnProcessingToken += OnProcessingToken;
        }

        public LFCTokenSubstituter TokenSubstituter { get; private set; }

        /// <summary>
        /// With substituteTokenIfTypeIsNotString false, flow tokens of another type than String
        /// stay in the text. Null gives an empty string.
        /// </summary>
        public string SubstituteTokens(string input, bool substituteTokenIfTypeIsNotString)
        {
            if (string.IsNullOrEmpty(input))
                return input ?? string.Empty;
            _substituteTokenIfTypeIsNotString = substituteTokenIfTypeIsNotString;
            try
            {
                return TokenSubstituter.SubstituteTokens(input);
            }
            finally
            {
                _substituteTokenIfTypeIsNotString = true;
            }
        }

        public bool ContainsToken(string input)
        {
            if (string.IsNullOrEmpty(input))
                return false;
            string tokenName, format, regex, index;
            return LFCTokenSubstituter.ParseTokenString(input, out tokenName, out format, out regex, out index);
        }

        /// <summary>
        /// The token's values read as its Type says, with Pattern as the date format when given.
        /// Empty values and values holding a token stay strings; a value that can't be read throws
        /// 20031.
        /// </summary>
        public List<object> ParseRawValues(LFCTokenValue token)
        {
            List<object> values = new List<object>();
            foreach (string raw in token.Value)
            {
                if (string.IsNullOrEmpty(raw) || ContainsToken(raw))
                {
                    values.Add(raw);
                    continue;
                }
                try
                {
                    values.Add(ParseRawValue(raw, token.Type, token.Pattern));
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException)
                {
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.FailParseTokenValue, ex, raw);
                }
            }
            return values;
        }

        private static object ParseRawValue(string raw, LFCTokenType type, string pattern)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            switch (type)
            {
                case LFCTokenType.DateTime:
                case LFCTokenType.Date:
                    return ParseDateTime(raw, pattern, culture);
                case LFCTokenType.Time:
                    return new TimeOfDay(ParseDateTime(raw, pattern, culture).TimeOfDay);
                case LFCTokenType.Number:
                    return double.Parse(raw, NumberStyles.Any, culture);
                case LFCTokenType.Integer:
                    return int.Parse(raw, NumberStyles.Integer, culture);
                case LFCTokenType.Long:
                    return long.Parse(raw, NumberStyles.Integer, culture);
                default:
                    return raw;
            }
        }

        private static DateTime ParseDateTime(string raw, string pattern, CultureInfo culture)
        {
            return string.IsNullOrEmpty(pattern) ? DateTime.Parse(raw, culture) : DateTime.ParseExact(raw, pattern, culture);
        }

        /// <summary>
        /// Runs the deferred work that reads the token, if any. A token the flow has is replaced
        /// by its values; one whose type keeps it in the text gets a definition with no callback,
        /// which the substituter leaves unreplaced.
        /// </summary>
        private LFCTokenDefinition OnProcessingToken(string tokenName, ILFCTokenSubstitutionContext context, LFCTokenDefinition existingTokenDefinition)
        {
            _context.ExecuteWork(new DeferredExecutionIdentifier(DeferredExecutionIdentifier.Category_ReadToken, string.Format("%({0})", tokenName)));

            LFCTokenValue token;
            if (!TryGetFlowToken(tokenName, out token))
                return null;
            if (_substituteTokenIfTypeIsNotString || token.Type == LFCTokenType.String)
                return FlowTokenDefinition(tokenName);
            return new LFCTokenDefinition { Format = LFCTokenFormat.PercentSign, SourceLocation = LFCTokenSource.Delegate };
        }

        private LFCTokenDefinition FlowTokenDefinition(string tokenName)
        {
            LFCTokenDefinition definition = new LFCTokenDefinition();
            definition.Format = LFCTokenFormat.PercentSign;
            definition.SourceLocation = LFCTokenSource.Delegate;
            definition.AddName(tokenName);
            definition.CustomCallback = (t, p) =>
            {
                LFCTokenValue token;
                return TryGetFlowToken(tokenName, out token) ? token.Value : null;
            };
            return definition;
        }

        private bool TryGetFlowToken(string tokenName, out LFCTokenValue token)
        {
            return _context.TryGetToken(string.Format("%({0})", tokenName), out token) || _context.TryGetToken(tokenName, out token);
        }
    }
}
