using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// The token dialog's text, its token menu and regular-expression helpers, and the test
    /// result: the text with each token replaced by its sample value (the system tokens by their
    /// values now). Tokens that the substituter does not replace are the unknown tokens.
    /// </summary>
    internal class LFCTokenDialogViewModel : LFCNotifyPropertyChangedBase
    {
        private static readonly Regex TokenName = new Regex(@"%\((?<name>[^;:)#]*)");
        private bool _showTokenAsPlain;
        private bool _canShowResult = true;
        private List<string> _selectedTokens = new List<string>();
        private string _formattedTokenStr;
        private string _testResult;

        /// <summary>
        /// tokens: the menu a token provider gives; its command items and empty places are left out.
        /// </summary>
        public LFCTokenDialogViewModel(IEnumerable<LFCTokenItem> tokens, string inputText)
        {
            AllTokens = tokens.Where(t => t != null && !t.IsCommand).ToList();
            InputText = inputText;
            TokenSubstituter = new LFCTokenSubstituter();
            TokenSubstituter.RegisterSystemTokens();
            foreach (LFCTokenItem token in Leaves(AllTokens))
            {
                LFCTokenDefinition definition = new LFCTokenDefinition { Format = LFCTokenFormat.PercentSign, SourceLocation = LFCTokenSource.FixedString };
                definition.AddName(TokenName.Match(token.ValueName).Groups["name"].Value);
                definition.SourceValue = token.DisplayName == Resources.LFCTokenDisplayName_LFCTokenWinAcct ? WindowsIdentity.GetCurrent().Name : token.TokenSampleValue;
                TokenSubstituter.RegisterToken(definition);
            }
            UpdateTestResult(inputText ?? string.Empty);
            TestResult = string.Empty;
        }

        public string InputText { get; set; }

        public IEnumerable<LFCTokenItem> AllTokens { get; private set; }

        public IEnumerable<LFCRegPattern> RegPatterns { get; } = LFCRegPattern.GetRegPatternHelpers();

        public LFCTokenSubstituter TokenSubstituter { get; private set; }

        public ICollection<string> UnknownTokens { get; private set; } = new List<string>();

        public bool ShowTokenAsPlain
        {
            get { return _showTokenAsPlain; }
            set
            {
                _showTokenAsPlain = value;
                OnPropertyChanged(nameof(ShowTokenAsPlain));
            }
        }

        /// <summary>
        /// While false, a change of the selection or of the selected token leaves the test result.
        /// </summary>
        public bool CanShowResult
        {
            set
            {
                _canShowResult = value;
                ShowSelectedResult();
            }
        }

        /// <summary>
        /// The texts of the tokens selected in the text.
        /// </summary>
        public List<string> CurSelectedTokenInRTB
        {
            set
            {
                _selectedTokens = value ?? new List<string>();
                ShowSelectedResult();
            }
        }

        /// <summary>
        /// The token string of the selected token, with its format and regular expression.
        /// </summary>
        public string FormattedTokenStr
        {
            get { return _formattedTokenStr; }
            set
            {
                _formattedTokenStr = value;
                OnPropertyChanged(nameof(FormattedTokenStr));
                ShowSelectedResult();
            }
        }

        public string TestResult
        {
            get { return _testResult; }
            set
            {
                _testResult = value;
                OnPropertyChanged(nameof(TestResult));
            }
        }

        /// <summary>
        /// Substitutes the tokens of the text into TestResult and keeps the names of the tokens
        /// left unreplaced.
        /// </summary>
        public void UpdateTestResult(string text)
        {
            IList<KeyValuePair<string, int>> replaced;
            TestResult = TokenSubstituter.SubstituteTokens(text, out replaced, false);
            UnknownTokens = TokenName.Matches(text).Cast<Match>().Where(m => !replaced.Any(r => r.Value == m.Index))
                .Select(m => m.Groups["name"].Value).Distinct().ToList();
        }

        private void ShowSelectedResult()
        {
            if (!_canShowResult || _showTokenAsPlain)
                return;
            if (_selectedTokens.Count == 0 || string.IsNullOrEmpty(_formattedTokenStr))
                TestResult = string.Empty;
            else
                UpdateTestResult(_formattedTokenStr);
        }

        private static IEnumerable<LFCTokenItem> Leaves(IEnumerable<LFCTokenItem> tokens)
        {
            foreach (LFCTokenItem token in tokens.Where(t => t != null))
            {
                if (token.Children != null)
                    foreach (LFCTokenItem leaf in Leaves(token.Children))
                        yield return leaf;
                else if (token.ValueName != null)
                    yield return token;
            }
        }
    }
}
