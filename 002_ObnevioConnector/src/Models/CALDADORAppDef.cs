using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;

namespace Obnevio.Connector.Models
{
    /// <summary>
    /// Application definition
    /// </summary>
	[Serializable]
    [XmlRoot(ElementName = "AppDef", IsNullable = true)]
    public class CALDADORAppDef: IComparable
    {
        /// <summary>
        /// Application constructor
        /// </summary>
        public CALDADORAppDef()
        {
            // The list is created here so that code using a definition with no Flows element never
            // meets a null list. XmlSerializer still replaces it when the element is present.
            Flows = new List<CALDADORFlowDef>();
            // ShowOverlayIcon defaults to true. XmlSerializer calls this constructor before it
            // reads attributes, so a file without showIcon keeps the icon, while a file with
            // showIcon="false" turns it off.
            ShowOverlayIcon = true;
        }

        /// <summary>
        /// flows
        /// </summary>
        [XmlArray("Flows")]
        [XmlArrayItem(typeof(CALDADORFlowDef), ElementName = "FlowDef")]
        public List<CALDADORFlowDef> Flows { get; set; }

        /// <summary>
        /// Process name, if specified, the profile should be activated when the foreground application has the defined process name.
        /// </summary>
        [XmlAttribute(AttributeName = "pname")]
        public string ProcessName { get; set; }

        /// <summary>
        /// Window Title
        /// </summary>
        [XmlAttribute(AttributeName = "wtitle")]
        public string WindowTitle { get; set; }

        /// <summary>
        /// Window class
        /// </summary>
        [XmlAttribute(AttributeName = "wclass")]
        public string WindowClass { get; set; }

        /// <summary>
        /// URL pattern, if Internet Explorer is the foreground window, and its URL matches, the profile should be activated.
        /// </summary>
        [XmlAttribute(AttributeName = "url")]
        public string URL { get; set; }

        /// <summary>
        /// Window Offset
        /// </summary>
        [XmlAttribute(AttributeName = "woffset")]
        public string WindowOffset { get; set; }

        /// <summary>
        /// Indicates if the profile have draggable button.
        /// </summary>
        [XmlAttribute(AttributeName = "enabledrag")]
        public bool EnableButtonDrag { get; set; }

        /// <summary>
        /// Indicates if the profile should has a litter icon on button
        /// </summary>
        [XmlAttribute(AttributeName = "showIcon")]
        public bool ShowOverlayIcon { get; set; }

        /// <summary>
        /// Indicates the display order.
        /// </summary>
        [XmlAttribute(AttributeName = "order")]
        public int OrderIndex { get; set; }

        /// <summary>
        /// Definition of user icon.
        /// </summary>
        [XmlElement(ElementName = "CustomIcon", IsNullable = true)]
        public CALDADORCustomIcon CustomIcon { get; set; }

        #region Designer Properties
        /// <summary>
        /// True if object has been modified from persisted data.
        /// </summary>
        [XmlIgnore]
        public bool IsChanged { get; set; }

        /// <summary>
        /// Used for comparing original offset setting.
        /// </summary>
        [XmlIgnore]
        public string OriginalWinOffset { get; set; }
        #endregion

        #region Runtime
        /// <summary>
        /// The definition is from all users profiles folders or personal profiles folder.
        /// </summary>
        [XmlIgnore]
        internal CALDADORAppScope Scope { get; set; }

        /// <summary>
        /// Gets and sets the profile name.
        /// </summary>
        [XmlIgnore]
        internal string Path { get; set; }

        /// <summary>
        /// Gets and sets the profile name.
        /// </summary>
        [XmlIgnore]
        internal string Name { get; set; }

        /// <summary>
        /// Internal flag to indicate the validity of the application definition.
        /// </summary>
        [XmlIgnore]
        internal CALDADORAppStatus Valid { get; set; }

        /// <summary>
        /// Indicates the working controlling window to make the mouse indicate the working window over paused dialog
        /// </summary>
        [XmlIgnore]
        internal int WorkingWindow { get; set; }
        #endregion

        /// <summary>
        /// Comparer interface implementation for sorting on order attribute.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            // This assumes obj is an CALDADORAppDef. A null argument or any other type makes
            // profile null, and the next line throws NullReferenceException. Definitions sort in
            // ascending order by OrderIndex, and an absent order attribute counts as 0.
            CALDADORAppDef profile = obj as CALDADORAppDef;
            return OrderIndex.CompareTo(profile.OrderIndex);
        }
    }
}
