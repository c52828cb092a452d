using System;
using Obnevio.Connector.Models;

namespace Obnevio.Connector.Wizard.Model
{
    /// <summary>
    /// One property a picked control can be read by: the text shown for it and the value read now.
    /// </summary>
    public class TokenContentModel
    {
        public TokenContentModel(LFCControlProperty property, string value, string sampleValue)
        {
            Property = property;
            Value = value;
            SampleValue = sampleValue;
        }

        public LFCControlProperty Property { get; }

        public string Value { get; }

        public string SampleValue { get; }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// The runtime id of the control a token builder now points at.
    /// </summary>
    public class ElementChangedEventArgs : EventArgs
    {
        public string NewElementId { get; set; }
    }
}
