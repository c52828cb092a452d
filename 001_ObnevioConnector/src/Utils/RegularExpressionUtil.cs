/*
 * Cuts possibly sensitive parts out of URLs and titles.
 */
using System;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.Utils
{
    internal static class RegularExpressionUtil
    {
        /// <summary>
        /// don't show sensitive info in url rule
        /// </summary>
        public static string RegURL(string url)
        {
            try
            {
                string pattern = @"([^/]*//[^/]*).*";
                Regex r = new Regex(pattern, RegexOptions.Multiline);
                var ms = r.Matches(url);
                if (ms.Count > 0)
                {
                    string replacement = "$1.*";
                    string replaced = Regex.Replace(url, pattern, replacement);
                    return replaced;
                }
                return url;
            }
            catch
            {
                return url;
            }
        }

        /// <summary>
        /// don't show sensitive info in title rule
        /// </summary>
        public static string RegTitle(string title)
        {
            // Every title becomes an empty string.
            return "";
        }
    }
}
