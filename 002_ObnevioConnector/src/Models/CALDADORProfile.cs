using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
	/// <summary>
	/// Represents an Obnevio Connector profile.
	/// </summary>
	[Serializable]
    [XmlRoot(ElementName = "Profile", IsNullable = false)]
    public class CALDADORProfile
    {
		/// <summary>
		/// Profile constructor
		/// </summary>
		public CALDADORProfile()
		{
            // New profiles are stamped with schema version 2.0. A loaded file overwrites this with
            // its own schemaversion attribute when the attribute is present.
            SchemaVersion = "2.0";
            ApplicationDefs = new List<CALDADORAppDef>();
		}

        /// <summary>
        /// Schema version
        /// </summary>
        [XmlAttribute(AttributeName = "schemaversion")]
        public string SchemaVersion { get; set; }

        /// <summary>
        /// Indicates if the profile should be disabled.
        /// </summary>
        [XmlIgnore]
        public bool? Disabled
        {
            get
            {
                // Parsing accepts "True" or "False" in any case. An empty, missing or unreadable
                // DisabledText gives null, meaning the value is not set.
                if (Boolean.TryParse(DisabledText, out bool val))
                {
                    return val;
                }
                return null;
            }
            set
            {
                // Setting null stores an empty string, which the getter reads back as null.
                if (value == null)
                {
                    DisabledText = string.Empty;
                    return;
                }
                // XmlConvert writes lowercase "true" or "false", the XML boolean form, and
                // Boolean.TryParse reads these back.
                DisabledText = XmlConvert.ToString((bool)value);
            }
        }

        /// <summary>
        /// Indicates if the profile should be disabled, will copy 
        /// Disabled's value after shallow cloning
        /// </summary>
        [XmlAttribute(AttributeName = "disabled")]
        public string DisabledText { get; set; }

        /// <summary>
        /// Application profile definitions
        /// </summary>
        [XmlArray("Apps")]
        [XmlArrayItem(typeof(CALDADORAppDef), ElementName = "AppDef")]
        public List<CALDADORAppDef> ApplicationDefs { get; set; }
    }
}
