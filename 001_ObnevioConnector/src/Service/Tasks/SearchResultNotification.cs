/*
 * Reports a desktop search outcome and, unlike the web access variant, never carries a URL. One
 * hit carries an OpenClientEntryComand for that entry. A query result with a count above 0 carries
 * an OpenClientSearchCommand, and zero hits carry no command.
 */
using System;
using System.Globalization;

namespace Obnevio.Connector.Service.Tasks
{
    class SearchResultNotification : ITaskNotification
    {

        private ITaskCommand _command;

        public SearchResultNotification(int entryId, bool isFolder)
        {
            _command = new OpenClientEntryComand(entryId, isFolder);
            SearchResultCount = 1;
        }

        public SearchResultNotification(string query, int count)
        {
            SearchResultCount = count;
            if (count > 0)
            {
                _command = new OpenClientSearchCommand(query);
            }
        }

        public bool SupportRefresh { get { return true; } }

        public int SearchResultCount { get; private set; }

        public ITaskCommand GetAssociatedCommand()
        {
            return _command;
        }

        /// <summary>
        /// The count fills placeholder {0} of the template, formatted with invariant culture.
        /// </summary>
        public string GetDisplayText(string str)
        {
            return String.Format(CultureInfo.InvariantCulture, str, SearchResultCount);
        }

        public string ExtendWindowUrl => null;
    }
}
