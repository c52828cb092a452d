using System;
using System.Windows;
using System.Globalization;

namespace Obnevio.Connector.Service
{
    public sealed class WebPageLayoutRegion
    {
        /// <summary>
        /// Expects at least ten comma-separated parts: id, z-index, left, top, right, bottom,
        /// client width, client height, scroll width, scroll height. Fewer parts throws
        /// IndexOutOfRangeException. Coordinates and sizes are parsed with the invariant culture.
        /// </summary>
        public WebPageLayoutRegion(string input)
        {
            string[] parts = input.Split(',');

            this.Id = parts[0];

            // The id is "tag" or "tag/lfcdid". LfcdID is null when there is no slash, and text
            // after a second slash is ignored.
            var temp = this.Id.Split('/');
            _tagName = temp[0];
            _lfcdid = temp.Length > 1? temp[1] : null;

            this.ZIndex = int.Parse(parts[1]);

            double left = double.Parse(parts[2], CultureInfo.InvariantCulture);
            double top = double.Parse(parts[3], CultureInfo.InvariantCulture);
            double right = double.Parse(parts[4], CultureInfo.InvariantCulture);
            double bottom = double.Parse(parts[5], CultureInfo.InvariantCulture);

            // Right and bottom become width and height: 10,20,110,70 gives a 100x50 rectangle at
            // (10,20). Right below left, or bottom below top, makes Rect throw ArgumentException.
            this.Rect = new Rect(left, top, right - left, bottom - top);
            // Convert.ToInt32 rounds half to even: 10.5 gives 10, and 11.5 gives 12.
            this.ClientWidth = Convert.ToInt32(double.Parse(parts[6], CultureInfo.InvariantCulture));
            this.ClientHeight = Convert.ToInt32(double.Parse(parts[7], CultureInfo.InvariantCulture));
            this.ScrollWidth = Convert.ToInt32(double.Parse(parts[8], CultureInfo.InvariantCulture));
            this.ScrollHeight = Convert.ToInt32(double.Parse(parts[9], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Element Id
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Bounding rectangle of the element
        /// </summary>
        public Rect Rect { get; private set; }

        /// <summary>
        /// Z-Index of the element
        /// </summary>
        public int ZIndex { get; private set; }

        /// <summary>
        /// Client area width of the element
        /// </summary>
        public int ClientWidth { get; private set; }

        /// <summary>
        /// Client area height of the element
        /// </summary>
        public int ClientHeight { get; private set; }

        /// <summary>
        /// Scrollable content area width of the element
        /// </summary>
        public int ScrollWidth { get; private set; }

        /// <summary>
        /// Scrollable content area height of the element
        /// </summary>
        public int ScrollHeight { get; private set; }

        private string _tagName;
        public string TagName {
            get {
                return _tagName;
            }
        }

        private string _lfcdid;
        public string LfcdID {
            get {
                return _lfcdid;
            }
        }
    }
}
