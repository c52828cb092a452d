using System;
using System.Drawing;
using Obnevio.Connector.Native;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Takes the screen pixels under a window.
    /// </summary>
    internal class WindowCapture
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.WindowCapture");

        /// <summary>
        /// Copies the window's screen rectangle; a zero handle captures the whole screen. The
        /// window must be on top, as the screen shows it. syncHandle is the captured window.
        /// </summary>
        public WindowSnapshot Capture(IntPtr hwnd, out IntPtr syncHandle)
        {
            syncHandle = hwnd;
            Rectangle bounds;
            if (hwnd == IntPtr.Zero)
            {
                bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
            }
            else
            {
                RECT rect;
                if (!Methods.GetWindowRect(hwnd, out rect))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.FailToTakeScreenshot);
                bounds = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
            if (bounds.Width <= 0 || bounds.Height <= 0)
                throw new CALDADORServiceException(CALDADORServiceErrorCode.FailToTakeScreenshot);

            log.InfoFormat("capture {0} at {1}", hwnd, bounds);
            Bitmap image = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(image))
            {
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            return new WindowSnapshot()
            {
                CapturedWindowImage = image,
                FullImage = true,
                RegionOfInterest = new System.Windows.Rect(0, 0, bounds.Width, bounds.Height)
            };
        }

        /// <summary>
        /// A new snapshot holding a copy of the given part, cut to the image's edges.
        /// </summary>
        public WindowSnapshot PortionOfCaptureWindow(WindowSnapshot snapshot, int x, int y, int width, int height)
        {
            Bitmap source = snapshot.CapturedWindowImage;
            Rectangle part = Rectangle.Intersect(new Rectangle(x, y, width, height), new Rectangle(0, 0, source.Width, source.Height));
            return new WindowSnapshot()
            {
                CapturedWindowImage = source.Clone(part, source.PixelFormat),
                FullImage = true,
                RegionOfInterest = new System.Windows.Rect(0, 0, part.Width, part.Height)
            };
        }
    }
}
