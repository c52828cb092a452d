/*
 * Sorts a scrolling capture's screenshots by horizontal index, then by vertical index. When
 * logging is enabled, it also writes each screenshot as a PNG through the logger's file output.
 * Process sorts the list in place, so calling it before Output makes the files come out in grid
 * order.
 */
using Obnevio.Connector.Utils;
using System;
using System.Drawing.Imaging;

namespace Obnevio.Connector.Service
{
    public class ScrollingCaptureInfoProcessor
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.TakeScreenshot");

        public void Process(ScrollingCaptureInfo captureInfo)
        {
            captureInfo.AllScreenshots.Sort(CompareScreenshots);
        }

        public void Output(ScrollingCaptureInfo captureInfo)
        {
            if (LogWrapper.EnableLog) {
                foreach (ScrollingScreenshotInfo info in captureInfo.AllScreenshots)
                {
                    // Each file is named from the two indexes and the left and top position, e.g.
                    // indexes 1 and 2 at left 0, top 480 give "01 - 02 - 0000 - 0480.png".
                    string fileName = string.Format("{0:00} - {1:00} - {2:0000} - {3:0000}.png", info.HorizonalIndex, info.VerticalIndex, info.Left, info.Top);
                    using (var stream = log.OutputFile(fileName))
                    {
                        info.Screenshot.Save(stream, ImageFormat.Png);
                    }
                }
            }
        }

        private int CompareScreenshots(ScrollingScreenshotInfo x, ScrollingScreenshotInfo y)
        {
            int result = x.HorizonalIndex - y.HorizonalIndex;
            if (result == 0)
            {
                result = x.VerticalIndex - y.VerticalIndex;
            }
            return result;
        }
    }
}
