/*
 * Holds the program path and arguments for a run-program wizard page, notifying bindings when
 * either changes, and exposes tokens from an injected provider. InitializeFromStep fills both
 * values from the first step's attributes through the setters, and IsValid depends on the path
 * alone.
 */
namespace Obnevio.Connector.Wizard.Model
{
    using System.Collections.Generic;
    using Obnevio.Connector.Token;
    using Obnevio.Connector.Models;
    using Obnevio.Connector.Wpf;

    internal class ExternalAppModel : LFCNotifyPropertyChangedBase, IInitializeFromStep
    {
        private string _appPath;
        private string _arguments;

        /// <summary>
        /// Shared empty list returned when the provider is null, so a missing provider gives an
        /// empty token list rather than null.
        /// </summary>
        private readonly static List<LFCTokenItem> EmptyTokens = new List<LFCTokenItem>();

        private ITokenProvider _tokenProvider;

        public string AppPath
        {
            get { return _appPath; }

            set
            {
                if (value == _appPath)
                    return;
                _appPath = value;
                OnPropertyChanged("AppPath");
            }
        }

        public string Arguments
        {
            get { return _arguments; }

            set
            {
                if (value == _arguments)
                    return;
                _arguments = value;
                OnPropertyChanged("Arguments");
            }
        }

        public ICollection<LFCTokenItem> Tokens
        {
            get
            {
                if (_tokenProvider == null)
                    return EmptyTokens;
                return _tokenProvider.GetTokens();
            }
        }

        public bool IsValid
        {
            get
            {
                // Arguments may stay empty. Only a null or empty program path makes the model
                // invalid.
                return !(string.IsNullOrEmpty(_appPath));
            }
        }

        public LFCStepDef[] AssociatedSteps { get; set; }

        public ExternalAppModel(ITokenProvider tokenProvider)
        {
            _tokenProvider = tokenProvider;
        }

        public bool InitializeFromStep(LFCStepDef[] steps)
        {
            // Only steps[0] is read, so the array must hold at least one step. Attributes with
            // other names are ignored, and a later attribute with the same name overwrites an
            // earlier one.
            foreach (LFCAttributeDef attr in steps[0].Attributes)
            {
                if (attr.Name == BuiltInConstant.Program)
                {
                    AppPath = attr.Value;
                }
                else if (attr.Name == BuiltInConstant.Arguments)
                {
                    Arguments = attr.Value;
                }
            }
            return true;
        }
    }
}
