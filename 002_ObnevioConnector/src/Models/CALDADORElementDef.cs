/*
 * Holds one node of a step's element tree: a name, name/value attributes and child nodes of the
 * same type, which XmlSerializer writes as nested Children/Child elements, so the tree can be any
 * depth.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Step element definition 
    /// </summary>
    [Serializable]
    public class CALDADORElementDef
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CALDADORElementDef()
        { 
            // Both lists start empty, so an element made with new can be filled or iterated
            // without null checks.
            Attributes = new List<CALDADORAttributeDef>();
            Children = new List<CALDADORElementDef>();
        }

        /// <summary>
        /// Element attributes
        /// </summary>
        [XmlArray("Attributes")]
        [XmlArrayItem(typeof(CALDADORAttributeDef), ElementName = "Attribute")]
        public List<CALDADORAttributeDef> Attributes { get; set; }

        /// <summary>
        /// Element name
        /// </summary>
        [XmlAttribute(AttributeName="name")]
        public string Name { get; set; }

        /// <summary>
        /// Element childrens
        /// </summary>
        [XmlArray("Children")]
        [XmlArrayItem(typeof(CALDADORElementDef), ElementName = "Child")]
        public List<CALDADORElementDef> Children { get; set; }
    }
}
