/*
 * Reports a web access search outcome together with the URL to show in the extended window. The
 * entry constructor always sets a count of 1 and an OpenWAEntryComand. The query constructor
 * attaches an OpenWASearchCommand only when the count is above 0, and otherwise leaves the command
 * null.
 */
using System;
using System.Globalization;

namespace Obnevio.Connector.Service.Tasks
{
    class SearchResultFromWANotification : ITaskNotification
    {

        private ITaskCommand _command;
        private string _url;

        public SearchResultFromWANotification(int entryId, bool isFolder, string url)
        {
            _command = new OpenWAEntryComand(entryId, isFolder);
            SearchResultCount = 1;
            _url = url;
        }

        public SearchResultFromWANotification(string query, int count, string url)
        {
            SearchResultCount = count;
            if (count > 0)
            {
                _command = new OpenWASearchCommand(query);
            }
            _url = url;
        }

        public bool SupportRefresh { get { return true; } }

        public int SearchResultCount { get; private set; }

        public ITaskCommand GetAssociatedCommand()
        {
            return _command;
        }

        /// <summary>
        /// The count fills placeholder {0}: template "{0} found" with count 7 gives "7 found".
        /// </summary>
        public string GetDisplayText(string str)
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture, str, SearchResultCount);
        }

        public string ExtendWindowUrl => _url;
    }
}
