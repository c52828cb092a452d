using System;

namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Pages and service of the web-access client. The address given may be the client's own
    /// (http://server/webaccess) or that of its connector service
    /// (http://server/webaccess/app_services/ConnectorIntegrationService.asmx); both give the
    /// same pages.
    /// </summary>
    internal static class WAUrlUtil
    {
        private const string ServicesFolder = "/app_services/";

        /// <summary>
        /// The page that shows one entry: a folder's browse page or a document's viewer.
        /// </summary>
        public static string GetSearchOneEntryUrl(string waUrl, string repository, int entryId, bool isFolder)
        {
            return string.Format("{0}/{1}.aspx?repo={2}&id={3}", GetClientUrl(waUrl), isFolder ? "browse" : "docview", Uri.EscapeDataString(repository ?? ""), entryId);
        }

        /// <summary>
        /// The search page that runs the query and lists its results.
        /// </summary>
        public static string GetSearchMultipleResults(string waUrl, string repository, string query)
        {
            return string.Format("{0}/search.aspx?repo={1}&q={2}", GetClientUrl(waUrl), Uri.EscapeDataString(repository ?? ""), Uri.EscapeDataString(query ?? ""));
        }

        /// <summary>
        /// The connector service that the program signs in to and calls.
        /// </summary>
        public static string GetServiceUrl(string waUrl)
        {
            return GetClientUrl(waUrl) + ServicesFolder + "ConnectorIntegrationService.asmx";
        }

        private static string GetClientUrl(string waUrl)
        {
            int pos = waUrl.IndexOf(ServicesFolder, StringComparison.OrdinalIgnoreCase);
            return (pos >= 0 ? waUrl.Substring(0, pos) : waUrl).TrimEnd('/');
        }
    }
}
