// Stand-in for the repository client's token substitution for new entry names and its session locale.
namespace Obnevio.RepositoryAccess
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Obnevio.RepositoryAccess.Common;

    public enum SystemProperty
    {
        Date, Time, DateOrTime, ContainingFolderId, FolderCount, Id, IndexingTime, Name, EntryGuid, UserName, UserSid, GlobalId
    }

    public enum LocaleFormat { ShortDate, LongDate, ShortDateTime, LongDateTime, ShortTime, LongTime, SimpleNumber, Scientific, Percent, Currency }

    public class FieldValue
    {
        public FieldType DataType;
        public FieldFormat Format;
        public string Currency, FormatPattern;
        public object Data;
    }

    public interface ITokenSubstitutionContext
    {
        FieldValue GetFieldValue(string objectType, string fieldName);
        object GetSystemProperty(SystemProperty systemProperty);
    }

    /// <summary>
    /// Replaces "%(name)" system tokens and "%(parent:Field)" field tokens, each with an optional
    /// ";format" (ICU or .NET pattern). Unknown tokens stay as they are.
    /// </summary>
    public class TokenSubstituter
    {
        private static readonly Regex TokenPattern = new Regex(@"%\((?<n>[^:;)]+)(:(?<p>[^;)]+))?(;(?<f>[^)]*))?\)");
        private readonly Dictionary<string, SystemProperty> systemTokens = new Dictionary<string, SystemProperty>(StringComparer.OrdinalIgnoreCase);

        public TokenSubstituter(Session session)
        {
            session.Check();
        }

        /// <summary>Token names in the order of SystemProperty.</summary>
        public void RegisterSystemTokens()
        {
            string[] names = { "date", "time", "datetime", "parentid", "gcount", "id", "uuid", "parentname", "parentuuid", "username", "usersid", "name" };
            for (int i = 0; i < names.Length; i++)
                systemTokens[names[i]] = (SystemProperty)i;
        }

        public string SubstituteTokens(string input, ITokenSubstitutionContext context, ILfLocale locale)
        {
            return TokenPattern.Replace(input ?? "", m =>
            {
                string format = m.Groups["f"].Success ? m.Groups["f"].Value : null;
                if (m.Groups["p"].Success && StoreData.Same(m.Groups["n"].Value, "parent"))
                {
                    FieldValue field = context.GetFieldValue("PARENT", m.Groups["p"].Value);
                    return Text(field.Data, format ?? (field.Format == FieldFormat.Custom ? field.FormatPattern : null), locale, field.DataType == FieldType.Date);
                }
                if (!m.Groups["p"].Success && systemTokens.TryGetValue(m.Groups["n"].Value, out SystemProperty property))
                    return Text(context.GetSystemProperty(property), format, locale, property == SystemProperty.Date);
                return m.Value;
            });
        }

        /// <summary>UTC dates are shown in the locale's time zone, a time of day as given; several values are joined by ", ".</summary>
        private static string Text(object value, string format, ILfLocale locale, bool dateOnly)
        {
            if (value is object[] values)
                return string.Join(", ", values.Select(v => Text(v, format, locale, dateOnly)));
            if (value is DateTime date && date.Kind == DateTimeKind.Utc)
                value = locale.ToLocalTime(date);
            if (value == null)
                return "";
            if (!string.IsNullOrEmpty(format))
                return locale.FormatCustom(value, format);
            if (value is DateTime)
                return locale.Format(value, dateOnly ? LocaleFormat.ShortDate : LocaleFormat.ShortDateTime);
            if (value is TimeOfDay time)
                return locale.Format(time, LocaleFormat.LongTime);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }
    }

    public interface ILfLocale : IDisposable
    {
        string LocaleName { get; set; }
        string TokenSpelling { get; set; }
        string TimeZoneId { get; set; }
        string CalendarType { get; set; }
        string Currency { get; set; }
        bool UseUserOverride { get; }
        string Format(object value, LocaleFormat localeFormat);
        string FormatCustom(object value, string pattern);
        string FormatCurrency(object value, string currencyCode);
        object Parse(string value, LocaleFormat localeFormat);
        DateTime ToLocalTime(DateTime dateTime);
        TimeOfDay ToLocalTime(TimeOfDay time);
        DateTime ToUniversalTime(DateTime dateTime);
        TimeOfDay ToUniversalTime(TimeOfDay time);
    }

    /// <summary>The machine's culture and time zone; custom patterns may use ICU letters (EEEE, a, G, S, '').</summary>
    public class OfflineLocale : ILfLocale
    {
        private static readonly string[] Patterns = { "d", "D", "g", "F", "t", "T", "0.#####", "0.#####E+0", "P", "C" };
        private CultureInfo culture = CultureInfo.CurrentCulture;
        private TimeZoneInfo zone = TimeZoneInfo.Local;

        public string LocaleName
        {
            get { return culture.Name.Replace('-', '_'); }
            set { culture = CultureInfo.GetCultureInfo(value.Replace('_', '-')); }
        }

        public string TokenSpelling { get; set; }

        public string TimeZoneId
        {
            get { return zone.Id; }
            set { zone = TimeZoneInfo.FindSystemTimeZoneById(value); }
        }

        public string CalendarType { get; set; } = "gregorian";
        public string Currency { get; set; }
        public bool UseUserOverride => true;

        public string Format(object value, LocaleFormat localeFormat)
        {
            if (localeFormat == LocaleFormat.Currency && Currency != null)
                return FormatCurrency(value, Currency);
            return Text(value, Patterns[(int)localeFormat], culture.NumberFormat);
        }

        public string FormatCustom(object value, string pattern)
        {
            string net = Regex.Replace(pattern, "E{4,}|E+|a|G+|S+|''", m =>
                m.Value[0] == 'E' ? (m.Length > 3 ? "dddd" : "ddd") : m.Value == "a" ? "tt" : m.Value[0] == 'G' ? "g" : m.Value[0] == 'S' ? new string('f', m.Length) : "\\'");
            return Text(value, net.Replace("¤", "'" + culture.NumberFormat.CurrencySymbol + "'"), culture.NumberFormat);
        }

        public string FormatCurrency(object value, string currencyCode)
        {
            var numbers = (NumberFormatInfo)culture.NumberFormat.Clone();
            numbers.CurrencySymbol = currencyCode;
            return Text(value, "C", numbers);
        }

        private string Text(object value, string pattern, NumberFormatInfo numbers)
        {
            if (value is TimeOfDay time)
                value = time.ToDateTime(DateTime.Today);
            if (value is DateTime date)
                return date.ToString(pattern, culture);
            return value is IFormattable formattable ? formattable.ToString(pattern, numbers) : Convert.ToString(value, culture);
        }

        public object Parse(string value, LocaleFormat localeFormat)
        {
            if (localeFormat <= LocaleFormat.LongDateTime)
                return DateTime.Parse(value, culture);
            if (localeFormat <= LocaleFormat.LongTime)
                return new TimeOfDay(DateTime.Parse(value, culture).TimeOfDay);
            if (localeFormat == LocaleFormat.Percent)
                return double.Parse(value.Replace(culture.NumberFormat.PercentSymbol, ""), NumberStyles.Any, culture) / 100;
            return double.Parse(value, NumberStyles.Any, culture);
        }

        public DateTime ToLocalTime(DateTime dateTime)
        {
            DateTime utc = dateTime.Kind == DateTimeKind.Local ? dateTime.ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return TimeZoneInfo.ConvertTimeFromUtc(utc, zone);
        }

        public TimeOfDay ToLocalTime(TimeOfDay time) => new TimeOfDay(ToLocalTime(time.ToDateTime(DateTime.UtcNow)).TimeOfDay);

        public DateTime ToUniversalTime(DateTime dateTime)
        {
            return dateTime.Kind == DateTimeKind.Utc ? dateTime : TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), zone);
        }

        public TimeOfDay ToUniversalTime(TimeOfDay time) => new TimeOfDay(ToUniversalTime(time.ToDateTime(DateTime.Today)).TimeOfDay);

        public void Dispose() { }
    }
}
