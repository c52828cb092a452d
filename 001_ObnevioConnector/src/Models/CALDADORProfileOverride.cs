using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// The current user's own settings of shared flows, kept apart from the profile files.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "ProfileOverride", IsNullable = false)]
    public class CALDADORProfileOverride
    {
        public CALDADORProfileOverride()
        {
            IdDefs = new List<CALDADORProfileOverrideSettingDef>();
        }

        [XmlArray("Flows")]
        [XmlArrayItem(typeof(CALDADORProfileOverrideSettingDef), ElementName = "Flow")]
        public List<CALDADORProfileOverrideSettingDef> IdDefs { get; set; }

        /// <summary>
        /// The setting of a flow; null when the user has none.
        /// </summary>
        public CALDADORProfileOverrideSettingDef GetById(string flowId)
        {
            return IdDefs.Find(d => d.FlowId == flowId);
        }

        public void AddOrUpdate(CALDADORProfileOverrideSettingDef def)
        {
            RemoveById(def.FlowId);
            IdDefs.Add(def);
        }

        public void RemoveById(string flowId)
        {
            IdDefs.RemoveAll(d => d.FlowId == flowId);
        }
    }

    /// <summary>
    /// The user's setting of one flow.
    /// </summary>
    [Serializable]
    public class CALDADORProfileOverrideSettingDef
    {
        [XmlAttribute(AttributeName = "id")]
        public string FlowId { get; set; }

        [XmlAttribute(AttributeName = "woffset")]
        public string WindowOffset { get; set; }

        [XmlIgnore]
        public bool IsChanged { get; set; }
    }
}
