// Stand-in for the maker's ICU-based localisation library: a calendar holding one moment, seen in its time zone.
using System;
using System.Globalization;

namespace Obnevio.I18n
{
    /// <summary>
    /// As in ICU, the time set is an instant (its ticks are UTC); fields and formatting show it in the calendar's zone.
    /// </summary>
    public class Calendar : I18nObject
    {
        private DateTime utc;

        private Calendar(System.Globalization.Calendar net, TimeZone zone)
        {
            Net = net;
            Zone = zone ?? TimeZone.CreateDefault();
        }

        public static Calendar CreateInstance(string type, TimeZone zone, Locale locale) => new Calendar(ToNet(type), zone);

        public static Calendar CreateUmmAlQura(TimeZone zone, Locale locale) => new Calendar(new UmAlQuraCalendar(), zone);

        internal System.Globalization.Calendar Net { get; }

        internal TimeZone Zone { get; }

        internal DateTime WallTime
        {
            get { return TimeZoneInfo.ConvertTimeFromUtc(utc, Zone.Info); }
            set { utc = TimeZoneInfo.ConvertTimeToUtc(new DateTime(value.Ticks, DateTimeKind.Unspecified), Zone.Info); }
        }

        public int HourOfDay => WallTime.Hour;

        public int Minute => WallTime.Minute;

        public int Second => WallTime.Second;

        public void SetTime(DateTime time)
        {
            utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : new DateTime(time.Ticks, DateTimeKind.Utc);
        }

        public DateTime GetTime() => utc;

        /// <summary>
        /// The .NET calendar for an ICU calendar type; unknown types are Gregorian, as in ICU.
        /// </summary>
        internal static System.Globalization.Calendar ToNet(string type)
        {
            switch (type)
            {
                case "islamic":
                case "islamic-civil":
                case "islamic-tbla":
                    return new HijriCalendar();
                case "islamic-umalqura":
                case "islamic-saudi":
                    return new UmAlQuraCalendar();
                case "hebrew":
                    return new HebrewCalendar();
                case "japanese":
                    return new JapaneseCalendar();
                case "buddhist":
                    return new ThaiBuddhistCalendar();
                case "roc":
                    return new TaiwanCalendar();
                case "persian":
                    return new PersianCalendar();
                default:
                    return new GregorianCalendar();
            }
        }

        /// <summary>
        /// Uses the calendar where the culture offers it; otherwise the culture's own calendar stays.
        /// </summary>
        internal static void Apply(DateTimeFormatInfo format, System.Globalization.Calendar calendar)
        {
            try
            {
                format.Calendar = calendar;
            }
            catch (ArgumentOutOfRangeException)
            {
            }
        }
    }
}
