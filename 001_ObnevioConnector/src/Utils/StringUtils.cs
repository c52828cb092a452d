/*
 * Static string helpers for comparison, truncation, yes/no parsing and conversion to and from
 * SecureString. Each helper works on its own.
 */
using System;
using System.Security;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Utils
{
    public class StringUtils
    {
        public static bool StringEqual(string str1, string str2)
        {
            return StringEqual(str1, str2, false);
        }

        /// <summary>
        /// Null and empty count as equal. Otherwise string.Compare decides, using the current
        /// culture.
        /// </summary>
        public static bool StringEqual(string str1, string str2, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(str1)
                && string.IsNullOrEmpty(str2))
            {
                return true;
            }
            else
            {
                return string.Compare(str1, str2, ignoreCase) == 0;
            }
        }

        /// <summary>
        /// The result is at most limitSize characters long: "abcdefgh" with limit 6 gives "abc...".
        /// A string exactly limitSize long is also cut, so "abcdef" gives "abc...". A limit of 3 or
        /// less returns the input unchanged.
        /// </summary>
        static public string Truncate(string str, int limitSize)
        {
            if (limitSize <= 3)
                return str;

            if (string.IsNullOrEmpty(str))
                return str;

            if (str.Length < limitSize)
                return str;

            return str.Substring(0, limitSize - 3) + "...";
        }

        static public string Trim(string str)
        {
            if (str == null)
                return null;
            else
                return str.Trim();
        }

        /// <summary>
        /// Only the first character counts, ignoring case. Text starting with 'y', 't' or '1' is
        /// true, so "Tomorrow" is true. Text starting with 'n', 'f' or '0' is false. Empty input or
        /// any other first character returns defVal.
        /// </summary>
        static public bool GetBooleanValue(string value, bool defVal)
        {
            if (string.IsNullOrEmpty(value))
                return defVal;

            string tempStr = value.Substring(0, 1);
            tempStr = tempStr.ToLower();
            if (tempStr == "y" || tempStr == "t" || tempStr == "1")
                return true;
            else if (tempStr == "n" || tempStr == "f" || tempStr == "0")
                return false;

            return defVal;
        }

        /// <summary>
        /// Compare two strings and ignore all of the space character(can ignore case).
        /// Which means:
        /// strA = "aa bb";
        /// strB = "aa b b";
        /// StringCompareIgnoreSpace(strA, strB);  //It will return TRUE because we ignored the space in the string.
        /// </summary>
        /// <param name="ignoreCase">true == ignore case</param>
        public static bool StringCompareIgnoreSpace(string value1, string value2, bool ignoreCase = false)
        {
            // \s+ removes tabs and line breaks as well as spaces. The comparison then uses the
            // invariant culture.
            value1 = Regex.Replace(value1, @"\s+", string.Empty);
            value2 = Regex.Replace(value2, @"\s+", string.Empty);
            int result = ignoreCase == true ? StringComparer.InvariantCultureIgnoreCase.Compare(value1, value2) : StringComparer.InvariantCulture.Compare(value1, value2);
            return result == 0;
        }

        /// <summary>
        /// Null gives an empty SecureString. The result is made read-only, so callers cannot append
        /// to it.
        /// </summary>
        public static SecureString GetSecureString(string pwd)
        {
            SecureString ss = new SecureString();
            if (pwd != null)
            {
                foreach (char ch in pwd)
                {
                    ss.AppendChar(ch);
                }
            }
            ss.MakeReadOnly();
            return ss;
        }

        /// <summary>
        /// Copies the secret into an unmanaged Unicode buffer and builds a managed string from it.
        /// The finally block then zeroes and frees the buffer. A null input returns an empty
        /// string.
        /// </summary>
        public static string GetStringFromSecureString(SecureString secureString)
        {
            if (secureString == null)
            {
                return "";
            }
            else
            {
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }
        }
    }
}
