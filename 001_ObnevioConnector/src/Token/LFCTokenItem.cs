using System.Collections.Generic;
using System.Linq;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;

namespace Obnevio.Connector.Token
{
    /// <summary>
    /// A token offered to the user: the text shown, the token string it stands for ("%(name)"),
    /// a sample value, and the tokens of a group. A command item (the token dialog) has no token.
    /// </summary>
    public class LFCTokenItem
    {
        /// <summary>
        /// The repository's system tokens, known when documents are created.
        /// </summary>
        private static readonly string[] LFSTokenNames = { "gcount", "id", "name", "uuid", "parentid", "parentname", "parentuuid", "username", "usersid" };

        public LFCTokenItem(string displayName, string valueName)
            : this(displayName, valueName, null)
        {
        }

        /// <summary>
        /// A bare name becomes the token string "%(name)".
        /// </summary>
        public LFCTokenItem(string displayName, string valueName, object sampleValue)
        {
            DisplayName = displayName;
            ValueName = valueName == null || valueName.StartsWith("%") ? valueName : string.Format("%({0})", valueName);
            TokenSampleValue = sampleValue;
        }

        public LFCTokenItem(string displayName, string valueName, bool isCommand)
            : this(displayName, valueName, null)
        {
            IsCommand = isCommand;
        }

        public string DisplayName { get; private set; }

        public string ValueName { get; private set; }

        /// <summary>
        /// One value, or a List&lt;object&gt; with one value per application.
        /// </summary>
        public object TokenSampleValue { get; set; }

        public ICollection<LFCTokenItem> Children { get; set; }

        public bool IsCommand { get; private set; }

        public bool IsInputBox { get; set; }

        /// <summary>
        /// The filter of a long group (the fields); null for other items.
        /// </summary>
        public TokenSearchBox SearchBox { get; set; }

        /// <summary>
        /// The tokens every flow knows: the Windows account and the date and time.
        /// </summary>
        public static List<LFCTokenItem> GetGlobalTokens()
        {
            return LoadToken.BuiltInTokens.Select(t => new LFCTokenItem(Resources.LFCTokenDisplayName_LFCTokenWinAcct, t.Item2))
                .Concat(new[] { new LFCTokenItem(Resources.LFCSystemToken_Datetime_DisplayName, "datetime") }).ToList();
        }

        /// <summary>
        /// The global tokens and the repository's system tokens.
        /// </summary>
        public static List<LFCTokenItem> GetGloablTokensWithLFSTokens()
        {
            return GetGlobalTokens().Concat(LFSTokenNames.Select(n => new LFCTokenItem(n, n))).ToList();
        }

        public class TokenSearchBox
        {
            public string SearchText { get; set; }
        }
    }
}
