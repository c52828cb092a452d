// Stand-in for the repository client's search: a small query language run over RepositoryStore (stemming, fuzziness and context hits are not done).
namespace Obnevio.RepositoryAccess
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    public enum SystemColumn { EntryId, EntryType, EntryTypeName, Name, FullPath, TemplateName, CreationDate, Relevance }

    public enum SortDirection { Descending }

    public enum EntryTypeFilter { EntryTypeFilterAll }

    public enum ComparisonCollationRule { Default, CaseSensitive }

    public enum FuzzyType { None }

    public class ColumnSpecifier
    {
        public ColumnSpecifier(SystemColumn column)
        {
            Column = column;
        }

        public SystemColumn Column { get; }
    }

    public class SearchListingSettings
    {
        public EntryTypeFilter EntryFilter;
        public bool FollowShortcuts, GroupByEntryType, IncludeShortcuts = true, OmitOldVersions;
        public ColumnSpecifier SortColumn = new ColumnSpecifier(SystemColumn.Relevance);
        public SortDirection SortDirection = SortDirection.Descending;

        /// <summary>Every column is always filled; this only records the request.</summary>
        public void AddColumn(SystemColumn column) { }
    }

    /// <summary>The search runs at once, so the operation is complete when returned.</summary>
    public class LongOperation
    {
        internal LongOperation(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public bool IsCompleted => true;
        public int ErrorCode { get; }

        public void Refresh() { }

        public void Cancel() { }
    }

    /// <summary>
    /// Query language (a subset): terms side by side must all match, "|" separates alternatives.
    /// A word or "phrase" (wildcards * and ?) is found in the entry name (relevance 2), in a field
    /// value or in the text of a page (1). {LF:Name="pattern"} matches the whole name; {[Template]}
    /// the template ({[]} any template); {[Template]:[Field]="pattern", [Field2]="pattern"} field
    /// values as stored text ({[]:[Field]="..."} with any template). Other braces give error 9020.
    /// </summary>
    public class Search : IDisposable
    {
        private static readonly Regex Terms = new Regex(@"\{[^{}]*\}|""[^""]*""|\||[^\s{}""|]+");
        private static readonly Regex NameTerm = new Regex(@"^\{\s*LF:Name\s*=\s*""(?<v>[^""]*)""\s*\}$", RegexOptions.IgnoreCase);
        private static readonly Regex FieldTerm = new Regex(@"^\{\s*\[(?<t>[^\]]*)\]\s*(:(?<f>.*))?\}$");
        private static readonly Regex FieldCondition = new Regex(@"\s*\[(?<n>[^\]]+)\]\s*=\s*""(?<v>[^""]*)""\s*(,|$)");
        private readonly Session session;
        private readonly string query;
        private Dictionary<StoreEntry, int> hits;

        public Search(Session session, string query)
        {
            this.session = session;
            this.query = query;
        }

        /// <summary>Only the collation, WillIncludeShortcuts and FullTextSearchResultLimit (the best hits kept; 0: all) change the result here.</summary>
        public ComparisonCollationRule ComparisonCollationRule;
        public int ContextHitLength, FullTextSearchResultLimit, FuzzyFactor;
        public FuzzyType FuzzyType;
        public bool IsStemmingEnabled, WillIncludeShortcuts = true;

        public LongOperation BeginRun(bool wait)
        {
            try
            {
                hits = Run();
                return new LongOperation(0);
            }
            catch (ObnevioRepositoryException e)
            {
                return new LongOperation(e.ErrorCode);
            }
        }

        public SearchResultListing GetResultListing(SearchListingSettings settings)
        {
            int error = hits == null ? BeginRun(true).ErrorCode : 0;
            if (error != 0)
                throw new ObnevioRepositoryException(error);
            StoreData data = session.Store();
            var rows = new List<object[]>();
            foreach (KeyValuePair<StoreEntry, int> hit in hits.Where(h => settings.IncludeShortcuts || h.Key.Type != EntryType.Shortcut))
            {
                StoreEntry e = settings.FollowShortcuts && hit.Key.Type == EntryType.Shortcut ? data.Entry(hit.Key.Target) ?? hit.Key : hit.Key;
                rows.Add(new object[] { e.Id, e.Type, StoreEntry.TypeNames[(int)e.Type], e.Name, data.PathOf(e), e.Template, e.Created, hit.Value });
            }
            int column = (int)(settings.SortColumn?.Column ?? SystemColumn.Relevance);
            int sign = settings.SortDirection == SortDirection.Descending ? -1 : 1;
            rows.Sort((a, b) =>
            {
                int c = settings.GroupByEntryType ? ((EntryType)a[1]).CompareTo(b[1]) : 0;
                c = c != 0 ? c : sign * Comparer<object>.Default.Compare(a[column], b[column]);
                return c != 0 ? c : string.Compare((string)a[4], (string)b[4], StringComparison.OrdinalIgnoreCase);
            });
            return new SearchResultListing(rows);
        }

        private Dictionary<StoreEntry, int> Run()
        {
            StoreData data = session.Store();
            var alternatives = Parse();
            var found = new Dictionary<StoreEntry, int>();
            foreach (StoreEntry e in data.Entries)
            {
                if (e.Id == 1 || (!WillIncludeShortcuts && e.Type == EntryType.Shortcut))
                    continue;
                int best = alternatives.Max(terms => terms.Count == 0 || terms.Any(t => t(e) == 0) ? 0 : terms.Sum(t => t(e)));
                if (best > 0)
                    found.Add(e, best);
            }
            return FullTextSearchResultLimit > 0 ? found.OrderByDescending(h => h.Value).ThenBy(h => h.Key.Id).Take(FullTextSearchResultLimit).ToDictionary(h => h.Key, h => h.Value) : found;
        }

        private List<List<Func<StoreEntry, int>>> Parse()
        {
            var alternatives = new List<List<Func<StoreEntry, int>>> { new List<Func<StoreEntry, int>>() };
            foreach (Match m in Terms.Matches(query ?? ""))
            {
                string text = m.Value;
                List<Func<StoreEntry, int>> terms = alternatives[alternatives.Count - 1];
                Match name = NameTerm.Match(text), field = FieldTerm.Match(text);
                if (text == "|")
                {
                    alternatives.Add(new List<Func<StoreEntry, int>>());
                }
                else if (text[0] != '{')
                {
                    Regex word = Pattern("*" + text.Trim('"') + "*");
                    terms.Add(e => word.IsMatch(e.Name) ? 2 : e.Values.Any(v => v.Values.Any(word.IsMatch)) || e.Pages.Any(p => p.Text != null && word.IsMatch(p.Text)) ? 1 : 0);
                }
                else if (name.Success)
                {
                    Regex pattern = Pattern(name.Groups["v"].Value);
                    terms.Add(e => pattern.IsMatch(e.Name) ? 1 : 0);
                }
                else if (field.Success)
                {
                    string template = field.Groups["t"].Value, conditions = field.Groups["f"].Value;
                    if (template.Length > 0 || !field.Groups["f"].Success)
                        terms.Add(e => template.Length == 0 ? (string.IsNullOrEmpty(e.Template) ? 0 : 1) : StoreData.Same(e.Template, template) ? 1 : 0);
                    int at = 0;
                    for (Match c = FieldCondition.Match(conditions); c.Success && c.Index == at; c = c.NextMatch())
                    {
                        string fieldName = c.Groups["n"].Value;
                        Regex pattern = Pattern(c.Groups["v"].Value);
                        terms.Add(e => e.Values.Any(v => StoreData.Same(v.Name, fieldName) && v.Values.Any(pattern.IsMatch)) ? 1 : 0);
                        at += c.Length;
                    }
                    if (at != conditions.Length)
                        throw new ObnevioRepositoryException(9020);
                }
                else
                {
                    throw new ObnevioRepositoryException(9020);
                }
            }
            return alternatives;
        }

        private Regex Pattern(string wildcards)
        {
            string regex = "^" + Regex.Escape(wildcards).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return new Regex(regex, ComparisonCollationRule == ComparisonCollationRule.CaseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
        }

        public void Dispose() { }
    }

    /// <summary>Rows count from 1; every column is filled, in the order of SystemColumn.</summary>
    public class SearchResultListing : IDisposable
    {
        private readonly List<object[]> rows;

        internal SearchResultListing(List<object[]> rows)
        {
            this.rows = rows;
        }

        public int RowCount => rows.Count;
        public int RowsCount => rows.Count;

        public object GetDatum(int row, SystemColumn column) => rows[row - 1][(int)column];

        public string GetDatumAsString(int row, SystemColumn column) => Convert.ToString(GetDatum(row, column), CultureInfo.CurrentCulture);

        public void Dispose() { }
    }
}
