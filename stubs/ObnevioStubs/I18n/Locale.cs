// Stand-in for the maker's ICU-based localisation library: locales and time zones over CultureInfo and TimeZoneInfo.
using System;
using System.Globalization;

namespace Obnevio.I18n
{
    /// <summary>
    /// The library's objects are disposed by their users; these hold nothing unmanaged.
    /// </summary>
    public abstract class I18nObject : IDisposable
    {
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// An ICU locale name such as "en_US" or "en_US@calendar=islamic-civil;currency=EUR".
    /// </summary>
    public class Locale : I18nObject
    {
        private readonly string keywords;

        public Locale() : this(CultureInfo.CurrentCulture.Name.Replace('-', '_'), null)
        {
        }

        private Locale(string baseName, string keywords)
        {
            BaseName = baseName;
            this.keywords = keywords ?? string.Empty;
            Culture = CreateCulture(baseName);
            string calendar = GetKeywordValue("calendar");
            if (calendar != null)
                Calendar.Apply(Culture.DateTimeFormat, Calendar.ToNet(calendar));
        }

        public static Locale CreateFromName(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            int at = name.IndexOf('@');
            return new Locale((at < 0 ? name : name.Substring(0, at)).Replace('-', '_'), at < 0 ? null : name.Substring(at + 1));
        }

        /// <summary>
        /// The name without its keywords, e.g. "en_US".
        /// </summary>
        public string BaseName { get; }

        /// <summary>
        /// The Windows locale id. Cultures without one (custom, 4096) report en-US.
        /// </summary>
        public int Lcid => Culture.LCID == 4096 ? 1033 : Culture.LCID;

        internal CultureInfo Culture { get; }

        /// <summary>
        /// The value of a keyword after '@' (e.g. "calendar"), or null when absent.
        /// </summary>
        public string GetKeywordValue(string keyword)
        {
            foreach (string pair in keywords.Split(';'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && string.Equals(pair.Substring(0, eq).Trim(), keyword, StringComparison.OrdinalIgnoreCase))
                    return pair.Substring(eq + 1).Trim();
            }
            return null;
        }

        private static CultureInfo CreateCulture(string baseName)
        {
            // ICU knows names that .NET lacks (en_US_POSIX): drop trailing parts until one is known.
            string name = baseName.Replace('_', '-');
            while (name.Length > 0)
            {
                try
                {
                    return new CultureInfo(name);
                }
                catch (CultureNotFoundException)
                {
                    int dash = name.LastIndexOf('-');
                    name = dash < 0 ? string.Empty : name.Substring(0, dash);
                }
            }
            return (CultureInfo)CultureInfo.InvariantCulture.Clone();
        }
    }

    public class TimeZone : I18nObject
    {
        private TimeZone(TimeZoneInfo info)
        {
            Info = info;
        }

        public static TimeZone CreateDefault() => new TimeZone(TimeZoneInfo.Local);

        public static TimeZone CreateTimeZone(string id)
        {
            try
            {
                return new TimeZone(TimeZoneInfo.FindSystemTimeZoneById(id));
            }
            catch (TimeZoneNotFoundException ex)
            {
                throw new ArgumentException("Unknown time zone: " + id, "id", ex);
            }
        }

        public string Id => Info.Id;

        internal TimeZoneInfo Info { get; }

        /// <summary>
        /// Offsets in milliseconds at a moment: date is a UTC instant, or with local set, a wall time in this zone.
        /// </summary>
        public void GetOffset(DateTime date, bool local, out int rawOffset, out int dstOffset)
        {
            TimeSpan total = local ? Info.GetUtcOffset(new DateTime(date.Ticks, DateTimeKind.Unspecified))
                                   : Info.GetUtcOffset(new DateTimeOffset(date.Ticks, TimeSpan.Zero));
            rawOffset = (int)Info.BaseUtcOffset.TotalMilliseconds;
            dstOffset = (int)total.TotalMilliseconds - rawOffset;
        }
    }
}
