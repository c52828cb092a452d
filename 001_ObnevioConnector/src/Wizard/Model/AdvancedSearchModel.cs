/*
 * Holds one search phrase for a wizard page, raises change notification when the phrase is set to
 * a new value, and offers the same text as the query.
 */
namespace Obnevio.Connector.Wizard.Model
{
    using Obnevio.Connector.Wpf;

    internal class AdvancedSearchModel : LFCNotifyPropertyChangedBase
    {
        private string _phrase;


        /// <summary>
        /// Query reads the same backing field as Phrase, but no notification is raised under the
        /// name Query.
        /// </summary>
        public string Query
        {
            get { return _phrase; }
        }


        public string Phrase
        {
            get { return _phrase; }
            set
            {
                if (value == _phrase)
                    return;
                _phrase = value;
                OnPropertyChanged("Phrase");
            }
        }


        public bool IsValid { get { return !string.IsNullOrEmpty(_phrase); } }
    }
}
