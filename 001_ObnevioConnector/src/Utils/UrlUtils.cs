using System;
using System.Diagnostics;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Defines utility methods to compare urls.
    /// </summary>
    public class UrlUtils
    {
        /// <summary>
        /// For example takes both url1 'http://site.example' and url2 'http://www.site.example/' matches.
        /// </summary> 
        /// <returns>Whether two url mathces meaning with same host and same path.</returns>
        public static bool MatchUrl(string str1, string str2)
        {
            // Empty string EqualsMatching 
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
            {
                return false;
            }
            Uri uri1;
            Uri uri2;
            bool isUri1 = Uri.TryCreate(str1.TrimEnd('/'), UriKind.Absolute, out uri1);
            bool isUri2 = Uri.TryCreate(str2.TrimEnd('/'), UriKind.Absolute, out uri2);

            if (!isUri1 || !isUri2)
            {
                return false;
            }

            return MatchHost(uri1, uri2)
                && string.Equals(uri1.PathAndQuery, uri2.PathAndQuery, StringComparison.OrdinalIgnoreCase)
                && string.Equals(uri1.Fragment, uri2.Fragment, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Two hosts are considered matching if 
        /// their substring not contains www. are matching.
        /// </summary>
        private static bool MatchHost(Uri uri1, Uri uri2)
        {
            string host1 = uri1.Host.Replace("www.", "");
            string host2 = uri2.Host.Replace("www.", "");
            return string.Equals(host1, host2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the URI.
        /// </summary>
        /// <param name="url">The URL.</param>
        public static void OpenUri(string url)
        {
            string safeUrl = GetSafeUrl(url);
            if (!string.IsNullOrEmpty(safeUrl))
            {
                // The address is handed to the shell, which opens it with the default handler.
                Process.Start(safeUrl);
            }
        }

        /// <summary>
        /// Only absolute URIs pass. Null or relative input returns null, and OpenUri then does
        /// nothing.
        /// </summary>
        private static string GetSafeUrl(string url)
        {
            Uri processedUri;
            if (Uri.TryCreate(url, UriKind.Absolute, out processedUri))
            {
                return processedUri.ToString();
            }
            return null;
        }
    }
}
