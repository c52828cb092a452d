using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Custom profile location settings
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "CustomProfileLocations", IsNullable = true)]
    public class CALDADORCustomProfileSetting
    {
        /// <summary>
        /// Custom profile locations
        /// </summary>
        [XmlElement("CustomProfileLocation")]
        public List<CustomProfileLocation> PSettings { get; set; }

        /// <summary>
        /// CALDADORCustomProfileSetting Constructor
        /// </summary>
        public CALDADORCustomProfileSetting()
        {
            // Created here so that a settings file with no CustomProfileLocation elements yields
            // an empty list instead of null.
            PSettings = new List<CustomProfileLocation>();
        }
    }

    /// <summary>
    /// Represents a custom profile location
    /// </summary>
    [Serializable]
    public class CustomProfileLocation
    {
        /// <summary>
        /// Custom Profile Path
        /// </summary>
        [XmlElement("Path")]
        public string Path { get; set; }

        /// <summary>
        /// Scan interval of the path
        /// </summary>
        [XmlElement(DataType = "int", ElementName = "IntervalTime")]
        public int IntervalTime { get; set; }

    }
}
