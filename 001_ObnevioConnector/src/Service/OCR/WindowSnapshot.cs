using System.Drawing;
using System.Windows;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// A captured window image. When FullImage is false only RegionOfInterest of the image is meant.
    /// </summary>
    public class WindowSnapshot
    {
        public Bitmap CapturedWindowImage { get; set; }

        public bool FullImage { get; set; }

        public Rect RegionOfInterest { get; set; }
    }
}
