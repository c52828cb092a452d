/*
 * Converts the current culture's .NET date and time patterns into another letter convention. In
 * that convention weekday names are runs of E, the AM/PM marker is "a" and the era is "G".
 * GetUserOverride fills the six pattern properties from a CultureInfo. Each property stays null
 * when its source pattern is empty. The two combined date-time patterns are built only when both
 * the date part and the long time pattern exist.
 */
namespace Obnevio.Connector.Utils
{
    using System;
    using System.Text;

    internal class LfDateTimeFormatInfo
    {
        // Properties
        public string ShortDatePattern { get; set; }
        public string LongDatePattern { get; set; }
        public string ShortDateTimePattern { get; set; }
        public string LongDateTimePattern { get; set; }

        public string ShortTimePattern { get; set; }
        public string LongTimePattern { get; set; }

        // Methods
        public static LfDateTimeFormatInfo GetUserOverride(Int32 lcid)
        {
            // CultureInfo(int) is created with user overrides on, so for the user's current
            // culture any customized regional formats are what get converted.
            return GetUserOverride(new System.Globalization.CultureInfo(lcid));
        }

        public static LfDateTimeFormatInfo GetUserOverride(System.Globalization.CultureInfo ci)
        {
            if (ci == null) throw new ArgumentNullException("ci");

            LfDateTimeFormatInfo di = new LfDateTimeFormatInfo();
            System.Globalization.DateTimeFormatInfo dtInfo = ci.DateTimeFormat;

            String shortDatePattern = FromWinDatePattern(dtInfo.ShortDatePattern);
            String longDatePattern = FromWinDatePattern(dtInfo.LongDatePattern);
            String longTimePattern = FromWinTimePattern(dtInfo.LongTimePattern);
            String shortTimePattern = FromWinTimePattern(dtInfo.ShortTimePattern);

            if (!String.IsNullOrEmpty(shortDatePattern))
            {
                di.ShortDatePattern = shortDatePattern;
                // The short date-time pattern pairs the short date with the long time, not the
                // short time. For example, "M/d/yyyy" and "h:mm:ss tt" give "M/d/yyyy h:mm:ss a".
                if (!String.IsNullOrEmpty(longTimePattern)) di.ShortDateTimePattern = shortDatePattern + " " + longTimePattern;
            }
            if (!String.IsNullOrEmpty(longDatePattern))
            {
                di.LongDatePattern = longDatePattern;
                if (!String.IsNullOrEmpty(longTimePattern)) di.LongDateTimePattern = longDatePattern + " " + longTimePattern;
            }
            if (!String.IsNullOrEmpty(longTimePattern)) di.LongTimePattern = longTimePattern;
            if (!String.IsNullOrEmpty(shortTimePattern)) di.ShortTimePattern = shortTimePattern;
            return di;
        }

        /// <summary>
        /// Returns null for null or empty input. Otherwise every "t" ends up as "a", so "h:mm:ss
        /// tt" becomes "h:mm:ss a".
        /// </summary>
        public static String FromWinTimePattern(String pattern)
        {
            if (String.IsNullOrEmpty(pattern)) return null;

            // C# and Win32 define time pattern letters differently...
            StringBuilder sb = new StringBuilder(pattern);
            // Replacing "tt" before the single "t" turns "tt" into one "a" rather than "aa".
            sb = sb.Replace("tt", "a"); // always replace this first
            sb = sb.Replace("t", "a");  // in case file uses "t" instead of "tt"
            return sb.ToString();
        }

        /// <summary>
        /// Returns null for null or empty input. Longer runs are replaced before shorter ones so
        /// that a four-letter weekday is not broken up by the three-letter rule. For example,
        /// "dddd, MMMM d, yyyy" becomes "EEEE, MMMM d, yyyy".
        /// </summary>
        public static String FromWinDatePattern(String pattern)
        {
            if (String.IsNullOrEmpty(pattern)) return null;

            // C# and Win32 define date patterns differently...
            StringBuilder sb = new StringBuilder(pattern);
            sb = sb.Replace("DDDD", "EEEE"); // 1 - always replace this first!
            sb = sb.Replace("Dddd", "EEEE"); // 2
            sb = sb.Replace("dddd", "EEEE"); // 3
            sb = sb.Replace("DDD", "EEE");   // 4
            sb = sb.Replace("Ddd", "EEE");   // 5
            sb = sb.Replace("ddd", "EEE");   // 6
            // By this point the three- and four-letter runs are already E, so only upper-case
            // day-number letters remain to be lowered.
            sb = sb.Replace("DD", "dd");     // 7
            sb = sb.Replace("Dd", "dd");     // 8
            sb = sb.Replace("D", "d");       // 9
            sb = sb.Replace("gg", "G");      // 10
            return sb.ToString();
        }
    }
}
