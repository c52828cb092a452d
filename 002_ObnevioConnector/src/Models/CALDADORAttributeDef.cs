using System;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Represents an Attribute definition
    /// </summary>
	[Serializable]
    public class CALDADORAttributeDef
    {
        /// <summary>
        /// The setter turns null into an empty string, so reads after any assignment never return
        /// null. A new attribute whose Value was never set still returns null.
        /// </summary>
        private string _value;

        /// <summary>
        /// Gets and sets the name of the attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets and sets the value of the attribute.
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string Value 
        { 
            get
            {
                return _value;
            }
            set
            {
                // Turning null into "" lets callers compare or concatenate the value without
                // checking for null.
                _value = (value == null ? "" : value);
            }
        }
    }
}
