using System.Windows;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Encapsulating a word parsed by OCR engine
    /// </summary>
    internal class OcrWord
    {
        /// <summary>
        /// Constructor for creating a OCR'ed word without a text value
        /// </summary>
        /// <param name="rect"></param>
        public OcrWord(System.Windows.Rect rect)
        {
            // Value stays null for words created from a rectangle only.
            this.Rectangle = rect;
        }

        public OcrWord(string value, Rect rect)
        {
            this.Value = value;
            this.Rectangle = rect;
        }

        /// <summary>
        /// Bounding rectangle of the portion found in the image file
        /// </summary>
        public Rect Rectangle { get; private set; }

        /// <summary>
        /// Text value of it
        /// </summary>
        public string Value{ get; private set; }
    }
}
