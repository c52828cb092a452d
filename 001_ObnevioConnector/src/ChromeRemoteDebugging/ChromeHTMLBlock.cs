/*
 * Holds one page element as read from the position lookup reply: its box edges and size, its text,
 * a CSS path, its tag name and form values. The DataMember names are the JSON keys of that reply,
 * so X and Y are filled from left and top.
 */
using System.Runtime.Serialization;

namespace Obnevio.Connector.ChromeRemoteDebugging
{
    [DataContract]
    class ChromeHTMLBlock
    {
        [DataMember(Name = "left")]
        public double X { get; set; }

        [DataMember(Name = "top")]
        public double Y { get; set; }

        [DataMember(Name = "right")]
        public double Right { get; set; }

        [DataMember(Name = "bottom")]
        public double Bottom { get; set; }

        [DataMember(Name = "width")]
        public double Width { get; set; }

        [DataMember(Name = "height")]
        public double Height { get; set; }

        [DataMember(Name = "text")]
        public string Text { get; set; }

        [DataMember(Name = "csspath")]
        public string CssPath { get; set; }

        [DataMember(Name = "tagname")]
        public string TagName { get; set; }

        [DataMember(Name = "selectionvalue")]
        public string SelectionValue { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

    }
}
