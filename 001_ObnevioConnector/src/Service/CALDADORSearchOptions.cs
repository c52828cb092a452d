using Obnevio.RepositoryAccess;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The user's search settings, read from the "[Settings]" attributes of the signed-in user.
    /// A missing or unreadable attribute keeps the default beside it.
    /// </summary>
    internal class CALDADORSearchOptions
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.CALDADORSearchOptions");

        public bool UseDefaultCollation { get; private set; } = true;
        public ComparisonCollationRule ComparisonCollationRule { get; private set; }
        public int ContextHitLength { get; private set; } = 80;
        public int FullTextSearchResultLimit { get; private set; }
        public int FuzzyFactor { get; private set; }
        public FuzzyType FuzzyType { get; private set; }
        public bool IsStemmingEnabled { get; private set; }
        public bool WillIncludeShortcuts { get; private set; } = true;
        public bool GroupByEntryType { get; private set; }
        public bool OmitOldVersions { get; private set; }

        public void LoadFromUserAttribute(Session session)
        {
            TrusteeAttributeCollection attributes;
            try
            {
                attributes = Trustee.GetAttributes(session.UserIdentity, "[Settings]", session);
            }
            catch (ObnevioRepositoryException e)
            {
                log.Error("cannot read the search settings", e);
                return;
            }
            string value;
            int number;
            if (attributes.TryGetValue("[Settings]SearchCollation", out value) && System.Enum.TryParse(value, true, out ComparisonCollationRule rule))
            {
                UseDefaultCollation = false;
                ComparisonCollationRule = rule;
            }
            if (attributes.TryGetValue("[Settings]SearchContextHitLength", out value) && int.TryParse(value, out number))
                ContextHitLength = number;
            if (attributes.TryGetValue("[Settings]SearchResultLimit", out value) && int.TryParse(value, out number))
                FullTextSearchResultLimit = number;
            if (attributes.TryGetValue("[Settings]SearchFuzzyFactor", out value) && int.TryParse(value, out number))
                FuzzyFactor = number;
            if (attributes.TryGetValue("[Settings]SearchFuzzyType", out value) && System.Enum.TryParse(value, true, out FuzzyType fuzzy))
                FuzzyType = fuzzy;
            IsStemmingEnabled = StringUtils.GetBooleanValue(attributes["[Settings]SearchStemming"], IsStemmingEnabled);
            WillIncludeShortcuts = StringUtils.GetBooleanValue(attributes["[Settings]SearchIncludeShortcuts"], WillIncludeShortcuts);
            GroupByEntryType = StringUtils.GetBooleanValue(attributes["[Settings]SearchGroupByEntryType"], GroupByEntryType);
            OmitOldVersions = StringUtils.GetBooleanValue(attributes["[Settings]SearchOmitOldVersions"], OmitOldVersions);
        }
    }
}
