using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Flow definition
    /// </summary>
    [Serializable]
    public class CALDADORFlowDef
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CALDADORFlowDef()
        {
            // Created here so that a flow without a Steps element deserializes with an empty list
            // instead of null.
            Steps = new List<CALDADORStepDef>();
        }

        /// <summary>
        /// FlowDef Id attribute
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string Id { get; set; }

        /// <summary>
        /// Name of the flow
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }

        /// <summary>
        /// if prefer to interact with browser.
        /// </summary>
        [XmlAttribute(AttributeName = "preferweb")]
        public bool PreferWeb { get; set; }

        /// <summary>
        /// if run in background
        /// </summary>
        [XmlAttribute(AttributeName = "background")]
        public bool AutomaticallyBackgroundRun { get; set; }

        /// <summary>
        /// Indicates if it shows iFrame when running in background
        /// </summary>
        [XmlAttribute(AttributeName = "iframe")]
        public bool ShowIframe { get; set; }

        /// <summary>
        /// if this flow can only run manually.
        /// </summary>
        [XmlAttribute(AttributeName = "manuallyrun")]
        public bool ManuallyRun { get; set; }

        /// <summary>
        /// Instractions of the flow
        /// </summary>
        [XmlAttribute(AttributeName = "instruction")]
        public string Instruction { get; set; }

        /// <summary>
        /// Current version of the flow
        /// </summary>
        [XmlIgnore]
        public string Version { get; set; }

		/// <summary>
		/// Id of next corresponding actionitem
		/// </summary>
		[XmlIgnore]
		public string NextId { get; set; }
        
        /// <summary>
        /// Window title
        /// </summary>
        [XmlIgnore]
        public string WindowTitle { get; set; }

        /// <summary>
        /// Web URL of the web automation flow
        /// </summary>
        [XmlIgnore]
        public string Url { get; set; }

        /// <summary>
        /// Process name
        /// </summary>
        [XmlIgnore]
        public string ProcessName { get; set; }

        /// <summary>
        /// Window class
        /// </summary>
        [XmlIgnore]
        public string WindowClass { get; set; }

        /// <summary>
        /// Ocr parameters
        /// </summary>
        [XmlElement(ElementName = "Ocr")]
        public LFCOCRParameters OcrParameters { get; set; }

        /// <summary>
        /// Hot key defined for this profile
        /// </summary>
        [XmlElement]
        public CALDADORHotkey Hotkey { get; set; }

        /// <summary>
        /// All steps of flow 
        /// </summary>
        [XmlArray("Steps")]
        [XmlArrayItem(typeof(CALDADORStepDef), ElementName = "StepDef")]
        public List<CALDADORStepDef> Steps { get; set; }
    }
}
