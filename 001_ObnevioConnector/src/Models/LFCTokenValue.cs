using System;
using System.Collections.Generic;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// A token of a flow: its name, how its raw values are read (Type and Pattern) and the values
    /// themselves, in the order they were found.
    /// </summary>
    [Serializable]
    public class LFCTokenValue
    {
        public LFCTokenValue()
        {
            Value = new List<string>();
        }

        public string Name { get; set; }

        public LFCTokenType Type { get; set; }

        public string Pattern { get; set; }

        public List<string> Value { get; set; }
    }
}
