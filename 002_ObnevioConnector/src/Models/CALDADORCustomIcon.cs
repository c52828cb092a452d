using System;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
	/// <summary>
	/// Class to represent a profile's Custom icon.
	/// </summary>
	[Serializable]
	public class CALDADORCustomIcon
	{
        /// <summary>
        /// Custom icon type
        /// </summary>
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }

		/// <summary>
		/// Values for CustomIcon
		/// </summary>
		[XmlElement(ElementName = "Value")]
		public string Value { get; set; }

    }
}
