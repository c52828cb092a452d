/*
 * Holds the URL of an open-web-app step and a preview of that URL with its tokens replaced.
 * Setting WebUrl or EnableEncode recomputes EncodeUrl. With encoding on, replacement goes through
 * TokenStringUtil; otherwise the substituter replaces tokens directly. The substituter is built by
 * RegisterTokens from the provider's leaf tokens, so it must exist before either property changes
 * value. InitializeFromStep calls RegisterTokens before it reads the step attributes.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Token;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    internal class WebAppModel : LFCNotifyPropertyChangedBase, IInitializeFromStep
    {
        // 1.Web URL textbox
        private string _webUrl;
        public string WebUrl
        {
            get => _webUrl;
            set
            {
                if (value == _webUrl) return;
                _webUrl = value;
                EncodeUrl = _enableEncode ? EncodeTokens(_webUrl) : _tokenSubstituter.SubstituteTokens(_webUrl, true);
                OnPropertyChanged(nameof(WebUrl));
            }
        }

        // 2. Radio button
        private bool _enableEncode;
        public bool EnableEncode
        {
            get => _enableEncode;
            set
            {
                if (value == _enableEncode) return;
                _enableEncode = value;
                EncodeUrl = _enableEncode ? EncodeTokens(_webUrl) : _tokenSubstituter.SubstituteTokens(_webUrl, true);
                OnPropertyChanged(nameof(EnableEncode));
            }
        }

        // 3. Token list and replacement
        public void RegisterTokens()
        {
            // Each call builds a fresh substituter, so registrations from earlier calls are
            // dropped.
            _tokenSubstituter = new LFCTokenSubstituter();
            var allTokens = _tokenProvider.GetLeafTokens();
            foreach (LFCTokenItem oneTokenItem in allTokens)
            {
                if (oneTokenItem == null)
                {
                    continue;
                }

                // A token without a ValueName has no name to register, so it is skipped.
                if (string.IsNullOrEmpty(oneTokenItem.ValueName))
                {
                    continue;
                }

                LFCTokenDefinition tokenDef = DefineOneToken(oneTokenItem);

                _tokenSubstituter.RegisterToken(tokenDef);
            }
        }

        private static readonly List<LFCTokenItem> EmptyTokens = new List<LFCTokenItem>();

        private LFCTokenSubstituter _tokenSubstituter;

        private string EncodeTokens(string input)
        {
            return TokenStringUtil.EncodeTokenUrl(input, _tokenSubstituter);
        }

        private LFCTokenDefinition DefineOneToken(LFCTokenItem oneToken)
        {
            LFCTokenDefinition toReturn = new LFCTokenDefinition();
            if (oneToken == null) return toReturn;

            string namePart = GetCanonicalTokenName(oneToken.ValueName);

            toReturn.AddName(namePart);
            toReturn.SourceLocation = LFCTokenSource.FixedString;
            toReturn.Format = LFCTokenFormat.PercentSign;
            // The Windows-account token previews as the current Windows identity's name; every
            // other token previews as its sample value.
            toReturn.SourceValue = oneToken.DisplayName == Resources.LFCTokenDisplayName_LFCTokenWinAcct ? WindowsIdentity.GetCurrent().Name : oneToken.TokenSampleValue;

            return toReturn;
        }

        /// <summary>
        /// Strips one leading "%" and then one enclosing pair of parentheses, so "%(Name)", "%Name"
        /// and "(Name)" all become "Name".
        /// </summary>
        private string GetCanonicalTokenName(string tokenName)
        {
            string namePart = tokenName;
            if (namePart.StartsWith("%"))
                namePart = namePart.Substring(1, namePart.Length - 1);
            if (namePart.StartsWith("(") && namePart.EndsWith(")"))
                namePart = namePart.Substring(1, namePart.Length - 2);
            return namePart;
        }

        // 4. Result replaced URL
        private string _encodeUrl;
        public string EncodeUrl
        {
            get => _encodeUrl;
            set
            {
                if (value == _encodeUrl) return;
                _encodeUrl = value;
                OnPropertyChanged(nameof(EncodeUrl));
            }
        }

        // 5.Result replaced URL
        public void UpdateResultUrl()
        {
            // Applies the same rule as the two setters, for use after RegisterTokens has replaced
            // the substituter.
            EncodeUrl = EnableEncode ? EncodeTokens(_webUrl) : _tokenSubstituter.SubstituteTokens(_webUrl, true);
        }

        private ITokenProvider _tokenProvider;
        public ICollection<LFCTokenItem> Tokens => _tokenProvider == null ? EmptyTokens : _tokenProvider.GetTokens();
        public bool IsValid => !string.IsNullOrEmpty(_webUrl);

        public WebAppModel(ITokenProvider tokenProvider)
        {
            _tokenProvider = tokenProvider;
            // The fields are set directly, so construction needs no substituter and raises no
            // change events.
            _webUrl = "http://";
            _encodeUrl = _webUrl;
            _enableEncode = false;
        }

        public LFCStepDef[] AssociatedSteps { get; set; }
        /// <summary>
        /// Only steps[0] is read. Convert.ToBoolean accepts "true" or "false" in any case, gives
        /// false for null, and throws on other text; ToLFCStepDefInternal writes the flag with
        /// XmlConvert as "true" or "false", which parses back.
        /// </summary>
        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Ensure we have tokens
            RegisterTokens();

            // Get WebUrl from step attributes 
            foreach (LFCAttributeDef worker in steps[0].Attributes)
            {
                if (worker.Name == BuiltInConstant.WebUrl)
                {
                    WebUrl = worker.Value;
                }
                else if (worker.Name == BuiltInConstant.EnableEncodeUrl)
                {
                    EnableEncode = Convert.ToBoolean(worker.Value);
                }
            }

            return true;
        }
    }
}
