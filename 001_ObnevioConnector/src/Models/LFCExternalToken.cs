using System.Collections.Generic;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// A token given on the command line (/tn, /tv, /tp, /tt).
    /// </summary>
    public class LFCExternalToken
    {
        public LFCExternalToken()
        {
            TokenValue = new List<string>();
        }

        public string TokenName { get; set; }

        public List<string> TokenValue { get; set; }

        public string Pattern { get; set; }

        public string Type { get; set; }
    }
}
