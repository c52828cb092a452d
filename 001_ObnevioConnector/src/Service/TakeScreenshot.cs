/*
 * Takes a screenshot in the mode the step names and stores it under ScreenshotProperty in the flow
 * context. Window and browser modes use WindowScreenshotTaker. Full-screen mode captures the
 * screen, and select mode freezes the screen so the user can drag a rectangle. Every other mode
 * scrolls with the mouse wheel, takes a frame after each scroll and stitches the frames into one
 * bitmap. Failures other than CALDADORServiceException are wrapped as FailToTakeScreenshot. The
 * loading mark is shown again whatever the outcome. The step's page settings are attached to the
 * result before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Native;
using Obnevio.Connector.Service.OCR;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service
{
    /// <summary>
    /// Takes the screenshot of a TakeScreenshot step and keeps it in the flow context, where the
    /// ImportScreenshot steps after it find it.
    /// </summary>
    internal class TakeScreenshot : IWork
    {
        private static readonly LogWrapper log = LogWrapper.GetLogger("Svc.TakeScreenshot");

        /// <summary>
        /// Name of the context property holding the OCR.ScreenshotInfo taken.
        /// </summary>
        public const string ScreenshotProperty = "CALDADOR_Screenshot";

        /// <summary>
        /// Scrolling stops after 100 frames even if the picture is still changing.
        /// </summary>
        private const int MaxScrollingScreenshots = 100;
        private const int WheelNotches = 3;
        /// <summary>
        /// -WHEEL_DELTA * WheelNotches is -360, three notches downward. The unchecked cast turns it
        /// into 0xFFFFFE98, which the wheel event reads back as a signed amount.
        /// </summary>
        private const uint MOUSEEVENTF_WHEEL = 0x0800;
        private const int WHEEL_DELTA = 120;

        private ScreenshotCaptureMode _captureMode;
        private bool _useAdvancedStitchAlgorithm;
        /// <summary>
        /// This is the default pause of 500 ms, which the step's CaptureInterval attribute can
        /// replace.
        /// </summary>
        private int _captureInterval = 500;
        private bool _separateIntoPages;
        /// <summary>
        /// Stays 0 when the step does not give a page height.
        /// </summary>
        private int _imageHeightOfEachPage;

        /// <summary>
        /// CaptureInterval is the wait in milliseconds between a scroll and the next screenshot.
        /// </summary>
        public TakeScreenshot(LFCStepDef workerDef)
        {
            foreach (var a in workerDef.Attributes)
            {
                // The capture mode name is matched exactly, and Enum.Parse throws for a value that
                // is not a mode name. The other attribute names are compared without regard to
                // case. A step without a mode keeps the enum's zero value.
                if (a.Name == BuiltInConstant.ScreenshotCaptureMode)
                    _captureMode = (ScreenshotCaptureMode)Enum.Parse(typeof(ScreenshotCaptureMode), a.Value);
                else if (string.Equals(a.Name, BuiltInConstant.UseAdvancedStitchAlgorithm, StringComparison.InvariantCultureIgnoreCase))
                    _useAdvancedStitchAlgorithm = Convert.ToBoolean(a.Value);
                else if (string.Equals(a.Name, BuiltInConstant.CaptureInterval, StringComparison.InvariantCultureIgnoreCase))
                    _captureInterval = Convert.ToInt32(a.Value);
                else if (string.Equals(a.Name, BuiltInConstant.SeparateIntoLFPages, StringComparison.InvariantCultureIgnoreCase))
                    _separateIntoPages = Convert.ToBoolean(a.Value);
                else if (string.Equals(a.Name, BuiltInConstant.ImageHeightOfEachPage, StringComparison.InvariantCultureIgnoreCase))
                    _imageHeightOfEachPage = Convert.ToInt32(a.Value);
            }
        }

        public string WorkName
        {
            get { return Properties.Resources.STR_TAKING_SCREENSHOT; }
        }

        /// <summary>
        /// False when the user cancels the selection or the flow is terminated.
        /// </summary>
        public bool Execute(FlowContext context)
        {
            log.InfoFormat("start, mode {0}", _captureMode);
            ScreenshotInfo info;
            try
            {
                // The default branch covers every mode not listed, including the two scrolling
                // modes.
                switch (_captureMode)
                {
                    case ScreenshotCaptureMode.ScreenshotByWindow:
                    case ScreenshotCaptureMode.Browser:
                        info = new WindowScreenshotTaker().GetScreenshotInfo(context);
                        break;
                    case ScreenshotCaptureMode.FullScreen:
                        info = new ScreenshotInfo(CaptureScreen(context));
                        break;
                    case ScreenshotCaptureMode.ScreenshotBySelect:
                        info = SelectRegion(context, CaptureScreen(context), out _);
                        break;
                    default:
                        info = CaptureScrolling(context);
                        break;
                }
            }
            catch (CALDADORServiceException)
            {
                // Service errors pass through unchanged, so their own error codes reach the
                // caller. Every other exception is wrapped at the next catch.
                throw;
            }
            catch (Exception ex)
            {
                throw new CALDADORServiceException(CALDADORServiceErrorCode.FailToTakeScreenshot, ex);
            }
            finally
            {
                // The captures hide the loading mark; it shows again for the rest of the flow.
                if (context.LoadingMaskProvider != null)
                    context.LoadingMaskProvider.ShowLoadingMark(context.SourceWindow);
            }
            // info is null after a cancelled selection or an empty stitch. Termination is checked
            // after the capture, so a capture that finishes after Stop is thrown away.
            if (info == null || context.IsForceTerminated)
                return false;

            info.SeparateIntoPages = _separateIntoPages;
            info.HeightOfEachPage = _imageHeightOfEachPage;
            context.SetObjectProperty(ScreenshotProperty, info);
            log.InfoFormat("end, {0}x{1}", info.WindowScreenshot.CapturedWindowImage.Width, info.WindowScreenshot.CapturedWindowImage.Height);
            return true;
        }

        /// <summary>
        /// The whole screen, with the program's own marks hidden.
        /// </summary>
        private static WindowSnapshot CaptureScreen(FlowContext context)
        {
            // The program's own marks are hidden so they do not appear in the picture. Only the
            // overlay icon is restored here; Execute's finally restores the loading mark.
            context.HideLoadingMark();
            context.HideOverlayIcon();
            try
            {
                return new WindowCapture().Capture(IntPtr.Zero, out _);
            }
            finally
            {
                context.ShowOverlayIcon();
            }
        }

        /// <summary>
        /// Lets the user drag a rectangle over the screenshot; null when cancelled.
        /// </summary>
        private static ScreenshotInfo SelectRegion(FlowContext context, WindowSnapshot screen, out Rectangle region)
        {
            Rectangle selection = Rectangle.Empty;
            // The form runs on the UI thread through InvokeOnUIThread, and the lambda copies the
            // drag rectangle out into selection.
            bool selected = context.InvokeOnUIThread(() =>
            {
                using (var form = new RegionSelectForm(screen.CapturedWindowImage, SystemInformation.VirtualScreen))
                {
                    bool ok = form.ShowDialog() == DialogResult.OK;
                    selection = form.Selection;
                    return ok;
                }
            });
            region = selection;
            // The selection is in the form's coordinates and is used directly as the crop
            // rectangle on the screenshot. The full screen image is disposed whether or not the
            // user selected anything.
            var part = selected ? new WindowCapture().PortionOfCaptureWindow(screen, selection.X, selection.Y, selection.Width, selection.Height) : null;
            screen.CapturedWindowImage.Dispose();
            return part == null ? null : new ScreenshotInfo(part);
        }

        /// <summary>
        /// Scrolls the working window (AutoScrolling) or a region the user selects (ScrollRegion)
        /// with the mouse wheel, a screenshot after each scroll, until the picture stops changing;
        /// then stitches the screenshots into one.
        /// </summary>
        private ScreenshotInfo CaptureScrolling(FlowContext context)
        {
            var capture = new WindowCapture();
            Rectangle region;
            // In ScrollRegion mode this is the virtual screen's top-left corner. Adding it to the
            // region's coordinates gives the screen point where the cursor is placed.
            Point screenOrigin = SystemInformation.VirtualScreen.Location;
            IntPtr hwnd = IntPtr.Zero;
            if (_captureMode == ScreenshotCaptureMode.ScrollRegion)
            {
                ScreenshotInfo selected = SelectRegion(context, CaptureScreen(context), out region);
                if (selected == null)
                    return null;
                // Only the rectangle is kept, so the preview crop is disposed. hwnd stays zero, so
                // each frame is taken from the whole screen and then cropped to the region.
                selected.WindowScreenshot.CapturedWindowImage.Dispose();
            }
            else
            {
                // Only a browser page scrolls by itself to its end; LoadWindowTokens, run before
                // every flow, leaves the page's address in %(WindowUrl).
                LFCTokenValue url;
                // Auto scrolling needs a non-empty page address in the token. If the token is
                // missing or all its values are empty, the mode is refused.
                if (!context.TryGetToken("%(WindowUrl)", out url) || url.Value.TrueForAll(string.IsNullOrEmpty))
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.AutoScrollingNotSupported);
                hwnd = new IntPtr(context.WorkingWindow);
                // The window is brought to the front so the wheel events reach it. The region is
                // the whole window at (0,0) of the window capture, and the origin is the window's
                // top-left corner on screen.
                WindowManageUtil.ForceForegroundWindow(hwnd);
                System.Windows.Rect rect = Methods.GetWindowRect(hwnd);
                screenOrigin = new Point((int)rect.Left, (int)rect.Top);
                region = new Rectangle(0, 0, (int)rect.Width, (int)rect.Height);
            }

            var captureInfo = new ScrollingCaptureInfo();
            // Scrolling drives the mouse, so it waits for the slot PushDataToControl waits for.
            IDisposable niWorkItem;
            // Polls every 200 ms until the slot is granted. If the flow is terminated while
            // waiting, it throws ActionTerminated.
            while (!context.BeginNonInteractiveTask(out niWorkItem))
            {
                Thread.Sleep(200);
                if (context.IsForceTerminated)
                    throw new CALDADORServiceException(CALDADORServiceErrorCode.ActionTerminated);
            }
            context.HideLoadingMark();
            context.HideOverlayIcon();
            try
            {
                Bitmap previous = null;
                for (int row = 0; row < MaxScrollingScreenshots && !context.IsForceTerminated; row++)
                {
                    WindowSnapshot shot = capture.Capture(hwnd, out _);
                    Bitmap frame = capture.PortionOfCaptureWindow(shot, region.X, region.Y, region.Width, region.Height).CapturedWindowImage;
                    shot.CapturedWindowImage.Dispose();
                    // A frame identical to the previous one means the page stopped moving, so the
                    // end was reached; that frame is dropped rather than stitched.
                    if (previous != null && IsSameImage(previous, frame))
                    {
                        frame.Dispose();
                        break;
                    }
                    captureInfo.AllScreenshots.Add(new ScrollingScreenshotInfo() { VerticalIndex = row, Left = region.Left, Top = region.Top, Screenshot = frame });
                    previous = frame;
                    // The cursor is centred on the region so the wheel event scrolls what lies
                    // under it. For example, a window at (100,50) sized 800x600 puts the cursor at
                    // (500,350).
                    Methods.SetCursorPos(screenOrigin.X + region.X + region.Width / 2, screenOrigin.Y + region.Y + region.Height / 2);
                    Methods.mouse_event(MOUSEEVENTF_WHEEL, 0, 0, unchecked((uint)(-WHEEL_DELTA * WheelNotches)), UIntPtr.Zero);
                    Thread.Sleep(_captureInterval);
                }
            }
            finally
            {
                // The finally block releases the slot and restores the overlay even when a capture
                // throws.
                niWorkItem.Dispose();
                context.ShowOverlayIcon();
            }
            var processor = new ScrollingCaptureInfoProcessor();
            processor.Process(captureInfo);
            processor.Output(captureInfo);
            Bitmap stitched = Stitch(context, captureInfo.AllScreenshots, _useAdvancedStitchAlgorithm);
            if (stitched == null)
                return null;
            // The stitched bitmap is wrapped as a full image whose region of interest is the whole
            // bitmap.
            return new ScreenshotInfo(new WindowSnapshot() { CapturedWindowImage = stitched, FullImage = true, RegionOfInterest = new System.Windows.Rect(0, 0, stitched.Width, stitched.Height) });
        }

        /// <summary>
        /// Joins the screenshots top to bottom where each pair overlaps. The scroll step is the same
        /// each time, so the overlap found for one pair is the estimate for the next. The
        /// screenshots are disposed.
        /// </summary>
        internal static Bitmap Stitch(FlowContext context, List<ScrollingScreenshotInfo> screenshots, bool useAdvancedStitchAlgorithm)
        {
            if (screenshots.Count == 0)
                return null;
            var merger = new VerticalMerger();
            // result starts as a clone, so the first screenshot can be disposed as front on its
            // own without freeing the growing merged image.
            IImageProvider<Bitmap, int> result = new BitmapProvider((Bitmap)screenshots[0].Screenshot.Clone());
            IImageProvider<Bitmap, int> front = new BitmapProvider(screenshots[0].Screenshot);
            // The first guess is half a frame. For example, frames 600 pixels tall start with an
            // estimated overlap of 300.
            int estimatedOverlap = front.Height / 2;
            for (int i = 1; i < screenshots.Count && !context.IsForceTerminated; i++)
            {
                var back = new BitmapProvider(screenshots[i].Screenshot);
                var stitcher = new VerticalStitcher<Bitmap, int>(context, front, back, estimatedOverlap) { UseAdvancedAlgorithm = useAdvancedStitchAlgorithm };
                int overlap = stitcher.GetOverlap();
                log.InfoFormat("screenshot {0} overlaps by {1}", i, overlap);
                // An overlap of zero or less keeps the previous estimate for the next pair, but
                // this pair is still merged with the value that was found.
                if (overlap > 0)
                    estimatedOverlap = overlap;
                var merged = merger.Merge(result, back, overlap);
                // The old merged image and the front frame are disposed once the new merge exists.
                // The back frame then becomes the front for the next pair.
                result.Dispose();
                front.Dispose();
                result = merged;
                front = back;
            }
            front.Dispose();
            // The last front frame is disposed, but the merged bitmap is returned undisposed, so
            // the caller owns it.
            return result.Data;
        }

        private static bool IsSameImage(Bitmap x, Bitmap y)
        {
            // Bitmaps of different sizes never count as the same. Equal sizes in the same 32bpp
            // format give byte arrays of equal length.
            if (x.Width != y.Width || x.Height != y.Height)
                return false;
            byte[] xBytes = GetBytes(x), yBytes = GetBytes(y);
            for (int i = 0; i < xBytes.Length; i++)
                if (xBytes[i] != yBytes[i])
                    return false;
            return true;
        }

        private static byte[] GetBytes(Bitmap image)
        {
            var data = image.LockBits(new Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                // The stride may include row padding. At 32bpp, an 800x600 image has a stride of
                // 3200 and takes 1,920,000 bytes.
                byte[] bytes = new byte[data.Stride * data.Height];
                System.Runtime.InteropServices.Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                image.UnlockBits(data);
            }
        }

        /// <summary>
        /// The frozen screen under a cross cursor: drag a rectangle, Escape cancels.
        /// </summary>
        private sealed class RegionSelectForm : Form
        {
            private Point _start;

            /// <summary>
            /// The form is borderless and topmost and covers the given bounds, with the frozen
            /// screenshot as its background. KeyPreview lets the form see Escape before any child
            /// control does.
            /// </summary>
            public RegionSelectForm(Bitmap screen, Rectangle bounds)
            {
                FormBorderStyle = FormBorderStyle.None;
                StartPosition = FormStartPosition.Manual;
                Bounds = bounds;
                TopMost = true;
                ShowInTaskbar = false;
                KeyPreview = true;
                DoubleBuffered = true;
                BackgroundImage = screen;
                Cursor = Cursors.Cross;
            }

            public Rectangle Selection { get; private set; }

            protected override void OnMouseDown(MouseEventArgs e)
            {
                _start = e.Location;
                Selection = Rectangle.Empty;
            }

            protected override void OnMouseMove(MouseEventArgs e)
            {
                if (e.Button != MouseButtons.Left)
                    return;
                // The rectangle is normalised whatever the drag direction. For example, starting
                // at (300,200) and moving to (100,250) gives X 100, Y 200, width 200 and height
                // 50.
                Selection = Rectangle.FromLTRB(Math.Min(_start.X, e.X), Math.Min(_start.Y, e.Y), Math.Max(_start.X, e.X), Math.Max(_start.Y, e.Y));
                Invalidate();
            }

            protected override void OnMouseUp(MouseEventArgs e)
            {
                // A click without a drag gives an empty selection and leaves the form open.
                if (Selection.Width > 0 && Selection.Height > 0)
                    DialogResult = DialogResult.OK;
            }

            protected override void OnKeyDown(KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Escape)
                    DialogResult = DialogResult.Cancel;
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                using (var pen = new Pen(Color.Red, 2))
                    e.Graphics.DrawRectangle(pen, Selection);
            }
        }
    }
}
