using System.Collections.Generic;
using System.Globalization;
using Obnevio.RepositoryAccess;
using Obnevio.WebAccess.ClientLib.WebAccess;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Localised field names of a repository in the current UI language, read once from a session.
    /// </summary>
    internal class LocalizedStringProvider
    {
        private readonly Dictionary<string, Dictionary<string, string>> _fieldNames;

        public LocalizedStringProvider(Session session)
            : this(MetadataLocalizedNameUtil.GetAllFieldLocalizedNames(session))
        {
        }

        protected LocalizedStringProvider(Dictionary<string, Dictionary<string, string>> fieldNames)
        {
            _fieldNames = fieldNames;
        }

        /// <summary>
        /// The name in the UI culture or its parents ("de-CH", then "de"); "" when there is none.
        /// </summary>
        public string GetFieldLocalizedName(string fieldName)
        {
            Dictionary<string, string> names;
            if (_fieldNames == null || fieldName == null || !_fieldNames.TryGetValue(fieldName, out names))
                return string.Empty;
            for (CultureInfo culture = CultureInfo.CurrentUICulture; !string.IsNullOrEmpty(culture.Name); culture = culture.Parent)
            {
                string name;
                if (names.TryGetValue(culture.Name, out name))
                    return name;
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// The same over the web-access client.
    /// </summary>
    internal class LocalizedStringWAProvider : LocalizedStringProvider
    {
        public LocalizedStringWAProvider(WebAccessClientLib client)
            : base(MetadataLocalizedNameUtil.GetAllFieldLocalizedNames(client))
        {
        }
    }
}
