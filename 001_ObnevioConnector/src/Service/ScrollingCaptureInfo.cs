using System.Collections.Generic;
using System.Drawing;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// The screenshots of one scrolling capture.
    /// </summary>
    public class ScrollingCaptureInfo
    {
        public List<ScrollingScreenshotInfo> AllScreenshots { get; } = new List<ScrollingScreenshotInfo>();
    }

    /// <summary>
    /// One screenshot of a scrolling capture: its column and row, and the corner of the region it shows.
    /// </summary>
    public class ScrollingScreenshotInfo
    {
        public int HorizonalIndex { get; set; }

        public int VerticalIndex { get; set; }

        public int Left { get; set; }

        public int Top { get; set; }

        public Bitmap Screenshot { get; set; }
    }
}
