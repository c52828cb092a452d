using System.Collections.Generic;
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
        private readonly IRepositoryProvider _repository;
        private readonly ITokenProvider _tokenProvider;
        private string _query;

        public SearchModel(IRepositoryProvider repository, ITokenProvider tokenProvider, bool queryRequired = true)
        {
            _repository = repository;
            _tokenProvider = tokenProvider;
            QueryRequired = queryRequired;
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

        /// <summary>
        /// Whether a step needs a query (a search whose results a process starts on does).
        /// </summary>
        public bool QueryRequired { get; }

        public bool IsValid
        {
            get { return !QueryRequired || !string.IsNullOrWhiteSpace(_query); }
        }

        public bool UseNewSearchSyntax
        {
            get { return _repository.UseNewSearchSyntax; }
        }

        public IRepositoryProvider Repository
        {
            get { return _repository; }
        }

        public ICollection<LFCTokenItem> Tokens
        {
            get { return _tokenProvider.GetTokens(); }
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
