/*
 * Holds search settings with built-in defaults, which LoadFromUserAttribute replaces with the
 * user's "[Settings]" trustee attributes. Each number passes through Number, which keeps the
 * current value when the attribute is missing or is not an integer. Flag reads a boolean as such a
 * number, where any non-zero value means true. The case-sensitivity setting drives two properties
 * at once.
 */
using Obnevio.RepositoryAccess;
using System.Globalization;

namespace Obnevio.Connector.Service.Tasks
{
    /// <summary>
    /// The user's own search settings, kept as "[Settings]" attributes of the user in the
    /// repository. A setting the user never changed keeps the default below.
    /// </summary>
    internal class CALDADORSearchOptions
    {
        public bool UseDefaultCollation { get; private set; } = true;
        public ComparisonCollationRule ComparisonCollationRule { get; private set; } = ComparisonCollationRule.Default;
        public int ContextHitLength { get; private set; } = 40;
        public int FullTextSearchResultLimit { get; private set; }
        public int FuzzyFactor { get; private set; }
        public FuzzyType FuzzyType { get; private set; } = FuzzyType.None;
        public bool IsStemmingEnabled { get; private set; }
        public bool WillIncludeShortcuts { get; private set; } = true;
        public bool GroupByEntryType { get; private set; } = true;
        public bool OmitOldVersions { get; private set; } = true;

        public void LoadFromUserAttribute(Session session)
        {
            TrusteeAttributeCollection attributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            bool caseSensitive = Flag(attributes, "SearchCaseSensitive", false);
            // Both collation properties come from the same flag, which defaults to false when the
            // attribute is missing.
            UseDefaultCollation = !caseSensitive;
            ComparisonCollationRule = caseSensitive ? ComparisonCollationRule.CaseSensitive : ComparisonCollationRule.Default;
            ContextHitLength = Number(attributes, "SearchContextHitLength", ContextHitLength);
            FullTextSearchResultLimit = Number(attributes, "SearchFullTextResultLimit", FullTextSearchResultLimit);
            FuzzyFactor = Number(attributes, "SearchFuzzyFactor", FuzzyFactor);
            // The stored integer is cast to FuzzyType directly, and the current FuzzyType is the
            // fallback.
            FuzzyType = (FuzzyType)Number(attributes, "SearchFuzzyType", (int)FuzzyType);
            IsStemmingEnabled = Flag(attributes, "SearchStemming", IsStemmingEnabled);
            WillIncludeShortcuts = Flag(attributes, "SearchIncludeShortcuts", WillIncludeShortcuts);
            GroupByEntryType = Flag(attributes, "SearchGroupByEntryType", GroupByEntryType);
            OmitOldVersions = Flag(attributes, "SearchOmitOldVersions", OmitOldVersions);
        }

        private static int Number(TrusteeAttributeCollection attributes, string name, int fallback)
        {
            string value;
            int result;
            // The attribute key is "[Settings]" followed by the name, and the value is parsed with
            // invariant culture. For example, "25" gives 25, while "abc" or a missing key gives
            // the fallback.
            return attributes.TryGetValue("[Settings]" + name, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : fallback;
        }

        private static bool Flag(TrusteeAttributeCollection attributes, string name, bool fallback)
        {
            // For example, "2" gives true and "0" gives false. A value such as "True" is not an
            // integer, so it keeps the fallback.
            return Number(attributes, name, fallback ? 1 : 0) != 0;
        }
    }
}
