using System.Collections.Generic;
using System.Linq;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// A piece of regular expression offered in a menu: its description and the text inserted.
    /// The option helpers switch a matching option on; the others are patterns whose closing
    /// brackets the caret steps back into.
    /// </summary>
    public class LFCRegPattern
    {
        private static readonly LFCRegPattern[] Patterns =
        {
            new LFCRegPattern("Any character", "."),
            new LFCRegPattern("Any digit", @"\d"),
            new LFCRegPattern("Any letter or digit", @"\w"),
            new LFCRegPattern("Any white space", @"\s"),
            new LFCRegPattern("Zero or more times", "*"),
            new LFCRegPattern("One or more times", "+"),
            new LFCRegPattern("Zero or one time", "?"),
            new LFCRegPattern("Number of times", "{}"),
            new LFCRegPattern("Any one of the characters", "[]"),
            new LFCRegPattern("Group", "()"),
            new LFCRegPattern("Beginning of text", "^"),
            new LFCRegPattern("End of text", "$"),
        };

        private static readonly LFCRegPattern[] Options =
        {
            new LFCRegPattern("Ignore case", "(?i)"),
            new LFCRegPattern("^ and $ match at line breaks", "(?m)"),
            new LFCRegPattern(". matches line breaks", "(?s)"),
        };

        private LFCRegPattern(string description, string value)
        {
            Description = description;
            Value = value;
        }

        public string Description { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// The patterns, then the option helpers.
        /// </summary>
        public static ICollection<LFCRegPattern> GetRegPatternHelpers()
        {
            return Patterns.Concat(Options).ToList();
        }

        public static ICollection<LFCRegPattern> GetOptionRegPatternHelpers()
        {
            return Options;
        }

        public override string ToString()
        {
            return string.Format("{0}    {1}", Value, Description);
        }
    }
}
