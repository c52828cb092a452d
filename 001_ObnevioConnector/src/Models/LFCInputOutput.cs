using System;
using System.Collections.Generic;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// The tokens of a flow as the Output step writes them to a file and the Input step reads them
    /// back.
    /// </summary>
    [Serializable]
    public class LFCInputOutput
    {
        public LFCInputOutput()
        {
            TokenValues = new List<LFCTokenValue>();
        }

        public List<LFCTokenValue> TokenValues { get; set; }
    }
}
