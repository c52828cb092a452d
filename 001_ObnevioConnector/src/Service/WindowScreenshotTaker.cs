/*
 * Captures the flow's working window. It hides the loading mark and the overlay icon, forces the
 * window to the foreground, and wraps the capture result in a ScreenshotInfo.
 */
using Obnevio.Connector.Utils;
using System;

namespace Obnevio.Connector.Service
{
    class WindowScreenshotTaker : IScreenshotTaker
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.WindowScreenshotTaker");

        public WindowScreenshotTaker()
        {
        }

        /// <summary>
        /// Get screenshot information while can be captured
        /// </summary>
        public OCR.ScreenshotInfo GetScreenshotInfo(FlowContext context)
        {
            log.Info("start");
            int hWnd = context.WorkingWindow;
            context.HideLoadingMark();
            OCR.WindowCapture caputure = new OCR.WindowCapture();
            try
            {
                context.HideOverlayIcon();
                WindowManageUtil.ForceForegroundWindow(new IntPtr(context.WorkingWindow));
                IntPtr syncHandle;
                var result = new OCR.ScreenshotInfo(caputure.Capture(new IntPtr(hWnd), out syncHandle));
                log.Info("end");
                return result;
            }
            finally
            {
                // The overlay icon is restored even when the capture throws; the loading mark is
                // not shown again here.
                context.ShowOverlayIcon();
            }
        }
    }
}
