using Obnevio.Connector.Models;
using Obnevio.Connector.Token;
using Obnevio.Connector.Wpf;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// The repository search of a step: a query in the syntax the repository takes, with tokens.
    /// </summary>
    internal class SearchModel : LFCNotifyPropertyChangedBase, IInitializeFromStep
    {
        private readonly bool _queryRequired;
        private string _query;

        /// <summary>
        /// A search whose results a process starts on needs a query (queryRequired).
        /// </summary>
        public SearchModel(IRepositoryProvider repository, ITokenProvider tokenProvider, bool queryRequired = true)
        {
            _queryRequired = queryRequired;
        }

        public string Query
        {
            get { return _query; }
            set
            {
                if (value == _query)
                    return;
                _query = value;
                OnPropertyChanged(nameof(Query));
                OnPropertyChanged(nameof(IsValid));
            }
        }

        public bool IsValid
        {
            get { return !_queryRequired || !string.IsNullOrWhiteSpace(_query); }
        }


        public LFCStepDef[] AssociatedSteps { get; set; }

        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            LFCAttributeDef query = steps[0].Attributes.Find(a => a.Name == BuiltInConstant.LFQuery);
            if (query != null)
                Query = query.Value;
            return true;
        }
    }
}
