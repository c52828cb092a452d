using System;
using System.Collections.Generic;

namespace Obnevio.Connector.Token
{
    /// <summary>
    /// Describes one token the substituter knows: its names per language, its marker style and
    /// where its value comes from.
    /// </summary>
    public sealed class LFCTokenDefinition : ICloneable
    {
        /// <summary>
        /// ObjectType of a definition whose DateTime value prints as a date only.
        /// </summary>
        public const string DateToken = "DATE";

        /// <summary>
        /// Pairs of language tag and name; the empty tag holds the language-neutral names.
        /// </summary>
        private List<KeyValuePair<string, string>> _names = new List<KeyValuePair<string, string>>();

        public LFCTokenFormat Format { get; set; }

        public LFCTokenSource SourceLocation { get; set; }

        public object SourceValue { get; set; }

        public string ObjectType { get; set; }

        /// <summary>
        /// For Delegate definitions: called with the token name and the property name, returns
        /// the value (a list gives one piece per element).
        /// </summary>
        public Func<string, string, object> CustomCallback { get; set; }

        public void AddName(string name, string language = "")
        {
            _names.Add(new KeyValuePair<string, string>(language ?? "", name));
        }

        public IEnumerable<string> GetNames(string locale)
        {
            foreach (var pair in _names)
            {
                if (string.Equals(pair.Key, locale ?? "", StringComparison.OrdinalIgnoreCase))
                    yield return pair.Value;
            }
        }

        /// <summary>
        /// Finds the language tag of this definition that fits the locale: the same tag, or the
        /// longest tag the locale starts with ("pt-BR" and "pt_BR" fit "pt").
        /// </summary>
        public bool DoesLocaleMatch(string locale, out string name)
        {
            name = null;
            locale = (locale ?? "").Replace('_', '-');
            foreach (var pair in _names)
            {
                bool fits = string.Equals(pair.Key, locale, StringComparison.OrdinalIgnoreCase)
                    || (pair.Key.Length > 0 && locale.StartsWith(pair.Key + "-", StringComparison.OrdinalIgnoreCase));
                if (fits && (name == null || pair.Key.Length > name.Length))
                    name = pair.Key;
            }
            return name != null;
        }

        public object Clone()
        {
            LFCTokenDefinition copy = (LFCTokenDefinition)MemberwiseClone();
            copy._names = new List<KeyValuePair<string, string>>(_names);
            return copy;
        }
    }
}
