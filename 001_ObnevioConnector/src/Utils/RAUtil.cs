/*
 * Turns a repository field value into text with culture-independent formats, choosing the format
 * by comparing the exact runtime type. Null and any type not listed, such as float, ulong, bool,
 * byte or an enum, yield an empty string. A caller cannot tell these from an empty string value.
 */
namespace Obnevio.Connector.Utils
{
    using System;
    using System.Globalization;

    using Obnevio.RepositoryAccess.Common;

    public sealed class RAUtil
    {
        /// <summary>
        /// Converts the given value to a string.
        /// </summary>
        public static string ValueToString(object value)
        {
            if (value == null)
                return "";
            Type t = value.GetType();
            if (t == typeof(string))
                return (string)value;
            // "r" gives the RFC 1123 pattern with the invariant culture, so day and month names
            // stay English.
            if (t == typeof(DateTime))
                return ((DateTime)value).ToString("r", CultureInfo.InvariantCulture);
            if (t == typeof(TimeOfDay))
            {
                var timeOfDay = (TimeOfDay)value;
                // Milliseconds appear only when nonzero: 9:05:03 with 0 ms gives "09:05:03", and
                // with 7 ms it gives "09:05:03.007".
                if (timeOfDay.Millisecond == 0)
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}", timeOfDay.Hour, timeOfDay.Minute, timeOfDay.Second);
                else
                    return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}.{3:000}", timeOfDay.Hour, timeOfDay.Minute, timeOfDay.Second, timeOfDay.Millisecond);
            }
            // Exact type equality is used, so each numeric type needs its own branch. For integers
            // "g" prints plain digits with no grouping, for example 12345 gives "12345".
            if (t == typeof(double))
                return ((double)value).ToString("g", CultureInfo.InvariantCulture);
            if (t == typeof(decimal))
                return ((decimal)value).ToString("g", CultureInfo.InvariantCulture);
            if (t == typeof(long))
                return ((long)value).ToString("g", CultureInfo.InvariantCulture);
            if (t == typeof(uint))
                return ((uint)value).ToString("g", CultureInfo.InvariantCulture);
            if (t == typeof(int))
                return ((int)value).ToString("g", CultureInfo.InvariantCulture);
            if (t == typeof(ushort))
                return ((ushort)value).ToString("g", CultureInfo.InvariantCulture);
            if (t == typeof(short))
                return ((short)value).ToString("g", CultureInfo.InvariantCulture);
            // Base64FormattingOptions.None produces one line with no breaks, however long the
            // array is.
            if (t == typeof(byte[]))
                return Convert.ToBase64String((byte[])value, Base64FormattingOptions.None);
            return "";
        }
    }
}
