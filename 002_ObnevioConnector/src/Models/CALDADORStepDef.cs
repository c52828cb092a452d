using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Represnts a Step Definition
    /// </summary>
    /// <remarks>
    /// To use custom class for this step definition, it needs to have a implemented constructor.
    /// <code>  
    ///  public CLASSNAME(CALDADORStepDef stepDef, ClickHotkeyEventHandler handler)
    /// </code>
    /// </remarks>
    [Serializable]
    public class CALDADORStepDef
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CALDADORStepDef()
        {
            // Both lists are created here so that steps read without Elements or Attributes still
            // have empty, non-null collections.
            Elements = new List<CALDADORElementDef>();
            Attributes = new List<CALDADORAttributeDef>();
        }

        /// <summary>
        /// Agent of this step
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// Step attributes
        /// </summary>
        [XmlArray("Attributes")]
        [XmlArrayItem(typeof(CALDADORAttributeDef), ElementName = "Attribute")]
        public List<CALDADORAttributeDef> Attributes { get; set; }

        /// <summary>
        /// Step element
        /// </summary>
        [XmlArray("Elements")]
        [XmlArrayItem(typeof(CALDADORElementDef), ElementName = "Element")]
        public List<CALDADORElementDef> Elements { get; set; }

        /// <summary>
        /// OCR parameters for OCR step
        /// </summary>
        [XmlIgnore]
        internal LFCOCRParameters  OcrParameters { get; set; }

        /// <summary>
        /// Current controling window
        /// </summary>
        [XmlIgnore]
        internal int WorkingWindow { get; set; }

        /// <summary>
        /// manually run
        /// </summary>
        [XmlIgnore]
        internal bool ManuallyRun { get; set; }

        /// <summary>
        /// flow instructions
        /// </summary>
        [XmlIgnore]
        internal string Instruction { get; set; }

        /// <summary>
        /// Flow id.
        /// </summary>
        [XmlIgnore]
        internal string LoadedFlowId { get; set; }
    }
}
