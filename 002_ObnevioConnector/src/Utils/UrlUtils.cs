/*
 * Compares two URLs loosely, and opens a URL in the default handler only after it parses as an
 * absolute URI.
 */
using System;
using System.Diagnostics;

namespace Obnevio.Connector.Utils
{
    public class UrlUtils
    {
        /// <summary>
        /// Match urls without conisdering scheme, www, query string and matched case.
        /// </summary>
        /// <param name="str1"></param>
        /// <param name="str2"></param>
        /// <returns></returns>
        public static bool MatchUrl(string? str1, string? str2)
        {
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
            {
                return false;
            }

            // Trailing slashes are trimmed before parsing, so a path ending in "/" matches the
            // same path without it; relative or unparseable input gives false.
            var trimmedStr1 = str1.TrimEnd('/');
            var trimmedStr2 = str2.TrimEnd('/');

            Uri uri1;
            bool isUri1 = Uri.TryCreate(trimmedStr1, UriKind.Absolute, out uri1);

            Uri uri2;
            bool isUri2 = Uri.TryCreate(trimmedStr2, UriKind.Absolute, out uri2);

            if (!isUri1 || !isUri2)
            {
                return false;
            }

            // Scheme and port are never compared, so the http and https forms of one address
            // match; path, query and fragment must match, ignoring case.
            bool p1 = MatchHost(uri1, uri2);

            bool p2 = string.Equals(uri1.PathAndQuery, uri2.PathAndQuery, StringComparison.OrdinalIgnoreCase);

            bool p3 = string.Equals(uri1.Fragment, uri2.Fragment, StringComparison.OrdinalIgnoreCase);

            return p1 && p2 && p3;
        }

        private static bool MatchHost(Uri uri1, Uri uri2)
        {
            var host1 = uri1.Host.Replace("www.", string.Empty);
            var host2 = uri2.Host.Replace("www.", string.Empty);

            return string.Equals(host1, host2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Launches a Website in the default browser</summary>
        /// <param name="url">The URL to launch</param>
        public static void OpenUri(string url)
        {
            var result = GetSafeUrl(url);
            if (!string.IsNullOrEmpty(result))
            {
                // Only a string that Uri.TryCreate accepts as absolute reaches Process.Start;
                // anything else is ignored without error.
                ProcessStartInfo proc = new ProcessStartInfo(result);
                Process.Start(proc);
            }
        }

        private static string? GetSafeUrl(string? url)
        {
            Uri? uri = null;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                // Returns the parsed Uri's string form rather than the input text; null or
                // relative input gives null.
                return uri.ToString();
            }

            return null;
        }
    }
}
