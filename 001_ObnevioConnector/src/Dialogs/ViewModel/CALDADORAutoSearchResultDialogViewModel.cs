using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Service.Tasks;
using System.Collections.Generic;
using System.Globalization;

namespace Obnevio.Connector.Dialogs.ViewModel
{
    /// <summary>
    /// The hits of a background search (at most 25 are listed) and the way to open them.
    /// </summary>
    internal class CALDADORAutoSearchResultDialogViewModel
    {
        private readonly ISearchResultsProvider _results;
        private readonly ISearchResultHandler _handler;

        public CALDADORAutoSearchResultDialogViewModel(ISearchResultsProvider results, ISearchResultHandler handler)
        {
            _results = results;
            _handler = handler;
        }

        public List<SearchResultDoc> Results => _results.ListResults;

        public string ResultsText => string.Format(CultureInfo.CurrentCulture, "{0} {1}", _results.ResultsCount,
            _results.ResultsCount == 1 ? LFCDialogRes.labelResultsSingle_Content : LFCDialogRes.labelResults_Content);

        /// <summary>
        /// A listed shortcut opens its target.
        /// </summary>
        public void OpenEntry(SearchResultDoc doc)
        {
            _handler.HandleOpenEntry(doc.TargetID != -1 ? doc.TargetID : doc.EntryID, doc.IsFolder);
        }

        public void OpenAll()
        {
            _handler.HandleOpenSearch(_results.ParsedQuery);
        }
    }
}
