using System.Runtime.Serialization;

namespace Obnevio.Connector.FirefoxRemoteDebugging
{
    /// <summary>
    /// Represent a information of one tab in Firefox.
    /// </summary>
    [DataContract]
    internal class FirefoxTabInfo
    {
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        [DataMember(Name = "title")]
        public string title { get; set; }

        /// <summary>
        /// Gets or sets the URL.
        /// </summary>
        /// <value>
        /// The URL.
        /// </value>
        [DataMember(Name = "url")]
        public string url { get; set; }

        /// <summary>
        /// Gets or sets the tab actor.
        /// </summary>
        /// <value>
        /// The tab actor.
        /// </value>
        [DataMember(Name = "actor")]
        public string tabActor { get; set; }

        /// <summary>
        /// Gets or sets the console actor.
        /// </summary>
        /// <value>
        /// The console actor.
        /// </value>
        [DataMember(Name = "consoleActor")]
        public string consoleActor { get; set; }
    }

    /// <summary>
    /// A data type represent the actors of frame for each tab can used to communicate between server and client
    /// </summary>
    [DataContract]
    internal class FrameInfo
    {
        /// <summary>
        /// Gets or sets the frame actor.
        /// </summary>
        /// <value>
        /// The frame actor.
        /// </value>
        [DataMember(Name = "actor")]
        public string frameActor { get; set; }
        /// <summary>
        /// Gets or sets the depth.
        /// </summary>
        /// <value>
        /// The depth.
        /// </value>
        [DataMember(Name = "depth")]
        public int depth { get; set; }
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember(Name = "type")]
        public string type { get; set; }
        /// <summary>
        /// Gets or sets the this value.
        /// </summary>
        /// <value>
        /// The this value.
        /// </value>
        [DataMember(Name = "this")]
        public object thisValue { get; set; }
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        [DataMember(Name = "where")]
        public object location { get; set; }
        /// <summary>
        /// Gets or sets the environment.
        /// </summary>
        /// <value>
        /// The environment.
        /// </value>
        [DataMember(Name = "environment")]
        public object environment { get; set; }
    }

    /// <summary>
    /// A data type represent the evaluation result
    /// </summary>
    [DataContract]
    internal class FirefoxEvaluateResult
    {
        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        [DataMember(Name = "type")]
        public string type { get; set; }

        /// <summary>
        /// Gets or sets the name of the class.
        /// </summary>
        /// <value>
        /// The name of the class.
        /// </value>
        [DataMember(Name = "class")]
        public string className { get; set; }
        /// <summary>
        /// Gets or sets the grip actor.
        /// </summary>
        /// <value>
        /// The grip actor.
        /// </value>
        [DataMember(Name = "actor")]
        public string gripActor { get; set; }
        /// <summary>
        /// Gets or sets the preview.
        /// </summary>
        /// <value>
        /// The preview.
        /// </value>
        [DataMember(Name = "preview")]
        public FirefoxResultPreview preview { get; set; }
    }

    /// <summary>
    /// A data type represent previews of results 
    /// </summary>
    [DataContract]
    internal class FirefoxResultPreview
    {
        /// <summary>
        /// Gets or sets the name of the kind.
        /// </summary>
        /// <value>
        /// The name of the kind.
        /// </value>
        [DataMember(Name = "kind")]
        public string kind { get; set; }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        [DataMember(Name = "ownPropertiesLength")]
        public int length { get; set; }

        /// <summary>
        /// Gets or sets the block.
        /// </summary>
        /// <value>
        /// The block.
        /// </value>
        [DataMember(Name = "ownProperties")]
        public FirefoxHTMLBlock block { get; set; }
    }

    /// <summary>
    /// A data type represent the HTML block pattern
    /// </summary>
    [DataContract]
    internal class FirefoxHTMLBlock
    {
        /// <summary>
        /// Gets or sets the X.
        /// </summary>
        /// <value>
        /// The X.
        /// </value>
        [DataMember(Name = "left")]
        public PropertySimpleValuePattern X { set; get; }
        /// <summary>
        /// Gets or sets the y.
        /// </summary>
        /// <value>
        /// The y.
        /// </value>
        [DataMember(Name = "top")]
        public PropertySimpleValuePattern Y { set; get; }
        /// <summary>
        /// Gets or sets the right.
        /// </summary>
        /// <value>
        /// The right.
        /// </value>
        [DataMember(Name = "right")]
        public PropertySimpleValuePattern right { set; get; }
        /// <summary>
        /// Gets or sets the bottom.
        /// </summary>
        /// <value>
        /// The bottom.
        /// </value>
        [DataMember(Name = "bottom")]
        public PropertySimpleValuePattern bottom { set; get; }
        /// <summary>
        /// Gets or sets the width.
        /// </summary>
        /// <value>
        /// The width.
        /// </value>
        [DataMember(Name = "width")]
        public PropertySimpleValuePattern width { set; get; }
        /// <summary>
        /// Gets or sets the height.
        /// </summary>
        /// <value>
        /// The height.
        /// </value>
        [DataMember(Name = "height")]
        public PropertySimpleValuePattern height { set; get; }
        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        /// <value>
        /// The text.
        /// </value>
        [DataMember(Name = "text")]
        public PropertySimpleValuePattern text { set; get; }
        /// <summary>
        /// Gets or sets the css path.
        /// </summary>
        /// <value>
        /// The css path.
        /// </value>
        [DataMember(Name = "csspath")]
        public PropertySimpleValuePattern cssPath { set; get; }
        /// <summary>
        /// Gets or sets the name of the tag.
        /// </summary>
        /// <value>
        /// The name of the tag.
        /// </value>
        [DataMember(Name = "tagname")]
        public PropertySimpleValuePattern tagName { set; get; }
        /// <summary>
        /// Gets or sets the selection value.
        /// </summary>
        /// <value>
        /// The selection value.
        /// </value>
        [DataMember(Name = "selectionvalue")]
        public PropertySimpleValuePattern selectionValue { set; get; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember(Name = "value")]
        public PropertySimpleValuePattern value { set; get; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "name")]
        public PropertySimpleValuePattern name { set; get; }
    }

    /// <summary>
    /// A data type represents the detail of each property
    /// </summary>
    [DataContract]
    internal class PropertySimpleValuePattern
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PropertySimpleValuePattern"/> is configurable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if configurable; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "configurable")]
        public bool configurable { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PropertySimpleValuePattern"/> is enumerable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enumerable; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "enumerable")]
        public bool enumerable { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PropertySimpleValuePattern"/> is writable.
        /// </summary>
        /// <value>
        ///   <c>true</c> if writable; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "writable")]
        public bool writable { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [DataMember(Name = "value")]
        public object value { get; set; }
    }
}
