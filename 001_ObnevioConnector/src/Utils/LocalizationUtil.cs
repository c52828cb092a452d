using System.Globalization;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Culture names of the program: the /c switch, the display language kept in the options and
    /// the culture names that come from the repository.
    /// </summary>
    internal static class LocalizationUtil
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.LocalizationUtil");

        /// <summary>
        /// Display language chosen in the options, under the program's options key.
        /// </summary>
        private const string LanguageIsoName = "LanguageISO";

        /// <summary>
        /// A culture name such as "fr-FR" gives that culture. Null, empty or an unknown name gives
        /// the display language of GetCurrentLanguageFromRegistryWithDefaultValue.
        /// </summary>
        public static CultureInfo GetCultureInfoFromString(string culture)
        {
            return FindCulture(culture) ?? CultureInfo.GetCultureInfo(GetCurrentLanguageFromRegistryWithDefaultValue());
        }

        /// <summary>
        /// Gives the standard spelling of a culture name: "en-us" gives "en-US". A name that is no
        /// known culture is returned as it is.
        /// </summary>
        public static string GetStandardCulture(string culture)
        {
            return FindCulture(culture)?.Name ?? culture;
        }

        /// <summary>
        /// The display language kept in the options, in its standard spelling; without a known
        /// one the current UI culture of the system.
        /// </summary>
        public static string GetCurrentLanguageFromRegistryWithDefaultValue()
        {
            return FindCulture(RegistryUtil.GetCaldadorOptionsValueString(LanguageIsoName))?.Name ?? CultureInfo.CurrentUICulture.Name;
        }

        /// <summary>
        /// Keeps the display language chosen in the options; the next start uses it.
        /// </summary>
        public static void SetCurrentLanguageToRegistry(string culture)
        {
            RegistryUtil.SetCaldadorOptionsValueString(LanguageIsoName, culture);
        }

        /// <summary>
        /// Null for a null, empty or unknown name.
        /// </summary>
        private static CultureInfo FindCulture(string culture)
        {
            if (string.IsNullOrEmpty(culture))
                return null;
            try
            {
                return CultureInfo.GetCultureInfo(culture);
            }
            catch (CultureNotFoundException)
            {
                log.ErrorFormat("Unknown culture '{0}'.", culture);
                return null;
            }
        }
    }
}
