// Stand-in for the maker's ICU-based localisation library: ICU date patterns formatted and parsed with .NET.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Obnevio.I18n
{
    public enum DateFormatStyle
    {
        Long,
        Medium,
        Short
    }

    public class DateFormat : I18nObject
    {
        private readonly string icuPattern;
        private readonly string netPattern;
        private readonly Locale locale;
        private Calendar calendar;

        internal DateFormat(string icuPattern, string netPattern, Locale locale)
        {
            this.icuPattern = icuPattern;
            this.netPattern = netPattern;
            this.locale = locale ?? new Locale();
        }

        public static DateFormat CreateDateInstance(DateFormatStyle style, Locale locale) => new DateFormat(null, StylePattern(style, false, locale), locale);

        public static DateFormat CreateTimeInstance(DateFormatStyle style, Locale locale) => new DateFormat(null, StylePattern(style, true, locale), locale);

        public static DateFormat CreateDateTimeInstance(DateFormatStyle dateStyle, DateFormatStyle timeStyle, Locale locale)
        {
            return new DateFormat(null, StylePattern(dateStyle, false, locale) + " " + StylePattern(timeStyle, true, locale), locale);
        }

        /// <summary>
        /// A calendar system to show dates in, instead of the locale's.
        /// </summary>
        public Calendar UseCalendar
        {
            set { calendar = value; }
        }

        /// <summary>
        /// The position argument is ignored and nothing is set in it in this stub; in ICU the
        /// format call fills in the begin and end index of the field that the position names.
        /// </summary>
        public string Format(Calendar time, FieldPosition position)
        {
            DateTimeFormatInfo info = FormatInfo();
            DateTime wall = time.WallTime;
            string pattern = NetPattern(wall, info, time);
            return pattern.Length == 0 ? string.Empty : wall.ToString(pattern, info);
        }

        /// <summary>
        /// Reads text in this format (or, failing that, any date the locale reads) into the calendar.
        /// </summary>
        public void Parse(string text, Calendar time, ParsePosition position)
        {
            DateTimeFormatInfo info = FormatInfo();
            DateTime parsed;
            // On failure this stub throws NotSupportedException, and it never reads or moves the
            // position; ICU parses from the position's index, moves it past the text it read, and
            // on failure sets the error index instead of throwing.
            if (!DateTime.TryParseExact(text, NetPattern(time.WallTime, info, time), info, DateTimeStyles.AllowWhiteSpaces, out parsed)
                && !DateTime.TryParse(text, info, DateTimeStyles.AllowWhiteSpaces, out parsed))
                throw new NotSupportedException("The text is not a date: " + text);
            time.WallTime = parsed;
        }

        private DateTimeFormatInfo FormatInfo()
        {
            DateTimeFormatInfo info = (DateTimeFormatInfo)locale.Culture.DateTimeFormat.Clone();
            if (calendar != null)
                Calendar.Apply(info, calendar.Net);
            return info;
        }

        private string NetPattern(DateTime t, DateTimeFormatInfo info, Calendar time)
        {
            string pattern = netPattern ?? IcuPattern.ToNet(icuPattern, c => char.IsLetter(c) && c < 128, (c, n) => Field(c, n, t, info, time));
            return pattern.Length == 1 ? "%" + pattern : pattern;
        }

        /// <summary>
        /// The locale's .NET pattern for a style: Short, or Long for the others.
        /// </summary>
        private static string StylePattern(DateFormatStyle style, bool time, Locale locale)
        {
            DateTimeFormatInfo info = (locale ?? new Locale()).Culture.DateTimeFormat;
            // Medium falls through to the Long pattern in this stub; ICU's medium style is a form
            // of its own between short and long, such as one with an abbreviated month name.
            if (style == DateFormatStyle.Short)
                return time ? info.ShortTimePattern : info.ShortDatePattern;
            return time ? info.LongTimePattern : info.LongDatePattern;
        }

        /// <summary>
        /// The .NET form of a run of n ICU pattern letters c; fields .NET lacks are computed into literals.
        /// </summary>
        private static string Field(char c, int n, DateTime t, DateTimeFormatInfo info, Calendar time)
        {
            string pad = new string('0', n);
            System.Globalization.Calendar cal = info.Calendar;
            switch (c)
            {
                case 'G':
                    return "gg";
                case 'y':
                case 'Y':
                case 'u':
                    return n == 1 ? "yyyy" : new string('y', n);
                case 'M':
                case 'L':
                    return n < 5 ? new string('M', n) : IcuPattern.Literal(info.GetMonthName(cal.GetMonth(t)).Substring(0, 1));
                case 'd':
                case 'h':
                case 'H':
                case 'm':
                case 's':
                    return new string(c, Math.Min(n, 2));
                case 'E':
                case 'e':
                case 'c':
                    if (c != 'E' && n < 3)
                        return IcuPattern.Literal((((int)t.DayOfWeek - (int)info.FirstDayOfWeek + 7) % 7 + 1).ToString(pad));
                    return n == 4 ? "dddd" : n == 5 ? IcuPattern.Literal(info.GetDayName(t.DayOfWeek).Substring(0, 1))
                        : n == 6 ? IcuPattern.Literal(info.GetShortestDayName(t.DayOfWeek)) : "ddd";
                case 'a':
                case 'b':
                case 'B':
                    return "tt";
                case 'K':
                    return IcuPattern.Literal((t.Hour % 12).ToString(pad));
                case 'k':
                    return IcuPattern.Literal((t.Hour == 0 ? 24 : t.Hour).ToString(pad));
                case 'S':
                    return n <= 7 ? new string('f', n) : "fffffff" + IcuPattern.Literal(new string('0', n - 7));
                case 'D':
                    return IcuPattern.Literal(cal.GetDayOfYear(t).ToString(pad));
                case 'w':
                    return IcuPattern.Literal(cal.GetWeekOfYear(t, info.CalendarWeekRule, info.FirstDayOfWeek).ToString(pad));
                case 'Q':
                case 'q':
                    int quarter = (cal.GetMonth(t) - 1) / 3 + 1;
                    return IcuPattern.Literal(n < 3 ? quarter.ToString(pad) : "Q" + quarter);
                case 'z':
                case 'v':
                case 'V':
                case 'O':
                case 'Z':
                case 'X':
                case 'x':
                    TimeSpan offset = time.Zone.Info.GetUtcOffset(time.GetTime());
                    string sign = offset < TimeSpan.Zero ? "-" : "+";
                    TimeSpan abs = offset.Duration();
                    if (c == 'Z' || c == 'X' || c == 'x')
                        return IcuPattern.Literal(c == 'X' && offset == TimeSpan.Zero ? "Z" : sign + abs.ToString("hhmm"));
                    if (offset == TimeSpan.Zero)
                        return IcuPattern.Literal("GMT");
                    return IcuPattern.Literal("GMT" + sign + (n >= 4 ? abs.ToString(@"hh\:mm") : abs.Minutes == 0 ? abs.Hours.ToString() : abs.ToString(@"h\:mm")));
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// A date format from an ICU pattern such as "EEEE, MMMM d, yyyy h:mm a".
    /// </summary>
    public class SimpleDateFormat : DateFormat
    {
        public SimpleDateFormat(string pattern, Locale locale) : base(pattern ?? throw new ArgumentNullException("pattern"), null, locale)
        {
        }
    }

    /// <summary>
    /// Holds nothing in this stub; in ICU a FieldPosition names a field and receives its begin and
    /// end index in the formatted text.
    /// </summary>
    public class FieldPosition : I18nObject
    {    }

    /// <summary>
    /// Holds nothing in this stub; in ICU a ParsePosition carries the index to parse from, is moved
    /// past the text read, and holds an error index.
    /// </summary>
    public class ParsePosition : I18nObject
    {    }

    /// <summary>
    /// Rewrites ICU patterns as .NET custom format strings.
    /// </summary>
    internal static class IcuPattern
    {
        /// <summary>
        /// Quoted text ('' is a quote) and other characters become escaped literals; each run of a pattern character
        /// goes through field (null means literal).
        /// </summary>
        internal static string ToNet(string icu, Func<char, bool> isPatternChar, Func<char, int, string> field)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < icu.Length;)
            {
                char c = icu[i];
                if (c == '\'')
                {
                    if (i + 1 < icu.Length && icu[i + 1] == '\'')
                    {
                        sb.Append("\\'");
                        i += 2;
                        continue;
                    }
                    for (i++; i < icu.Length; i++)
                    {
                        if (icu[i] == '\'')
                        {
                            if (i + 1 < icu.Length && icu[i + 1] == '\'')
                                i++;
                            else
                                break;
                        }
                        sb.Append(Literal(icu[i].ToString()));
                    }
                    i++;
                    continue;
                }
                int n = 1;
                while (i + n < icu.Length && icu[i + n] == c)
                    n++;
                i += n;
                string net = isPatternChar(c) ? field(c, n) : null;
                net = net ?? Literal(new string(c, n));
                // Keeps two fields apart in .NET ("dddd" then "d" must not read as "ddddd").
                if (sb.Length > 0 && net.Length > 0 && sb[sb.Length - 1] == net[0])
                    sb.Append("''");
                sb.Append(net);
            }
            return sb.ToString();
        }

        internal static string Literal(string text) => string.Concat(text.Select(ch => "\\" + ch));
    }
}
