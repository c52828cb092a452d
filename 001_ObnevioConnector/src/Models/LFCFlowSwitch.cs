using System;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Whether the current user has switched a shared flow on or off.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "FlowSwitch", IsNullable = false)]
    public class LFCFlowSwitch
    {
        [XmlAttribute(AttributeName = "on")]
        public bool On { get; set; }
    }
}
