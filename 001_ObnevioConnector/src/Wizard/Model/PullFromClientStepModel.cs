using System.Collections.Generic;
using Obnevio.Connector.Token;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// Writes the fields of the document open in the desktop client into a target window: the
    /// pages and steps of PullFromExternalSourceStepModel, with the document's tokens.
    /// </summary>
    internal class PullFromClientStepModel : PullFromExternalSourceStepModel
    {
        public PullFromClientStepModel()
            : base(new DocumentTokenProvider())
        {
        }

        /// <summary>
        /// The global tokens with those of the document's entry.
        /// </summary>
        private class DocumentTokenProvider : ITokenProvider
        {
            public ICollection<LFCTokenItem> GetTokens()
            {
                return new List<LFCTokenItem>(LFCTokenItem.GetGloablTokensWithLFSTokens());
            }

            public ICollection<LFCTokenItem> GetLeafTokens()
            {
                return new List<LFCTokenItem>(LFCTokenItem.GetGloablTokensWithLFSTokens());
            }
        }
    }
}
