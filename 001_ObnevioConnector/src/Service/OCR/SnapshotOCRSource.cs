/*
 * Turns a window snapshot, or a region cut from it, into an OCR source backed by a PNG file.
 * Create uses the whole image or the snapshot's own region of interest, and a non-null explicit
 * region overrides that choice. GetImageFile creates a GUID-named folder under the temp path on
 * first use, saves the bitmap there once and caches the path; the finalizer deletes that folder if
 * it exists.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Encapsulating a snapshot to be OCR'ed
    /// </summary>
    internal class SnapshotOCRSource : OCRSource
    {
        private string _imageToOcr = null;
        private string _tempFolder = null;
        private WindowSnapshot _snapshot;

        #region Constructor

        public static SnapshotOCRSource Create(WindowSnapshot snapshot)
        {
            if (snapshot.FullImage)
                return new SnapshotOCRSource(snapshot);
            else
                return new SnapshotOCRSource(snapshot, snapshot.RegionOfInterest);
        }

        /// <summary>
        /// A null rect falls back to the one-argument Create, so the snapshot's FullImage flag
        /// decides; a non-null rect always goes to the cropping constructor.
        /// </summary>
        public static SnapshotOCRSource Create(WindowSnapshot snapshot, Rect? rect)
        {
            if (rect == null)
                return Create(snapshot);
            else
                return new SnapshotOCRSource(snapshot, (Rect)rect);
        }

        private SnapshotOCRSource(WindowSnapshot snapshot)
        {
            this.ImageWidth = snapshot.CapturedWindowImage.Width;
            this.ImageHeight = snapshot.CapturedWindowImage.Height;
            this._snapshot = snapshot;
        }

        private SnapshotOCRSource(WindowSnapshot snapshot, Rect rect)
        {
            WindowCapture capture = new WindowCapture();
            // A zero width or height is rejected before any crop is attempted.
            if(rect.Width == 0 || rect.Height == 0)
                throw new LFCServiceException(LFCServiceErrors.INVALID_OCR_SEARCH_REGION);

            // Only the top-left corner is checked against the image bounds: on an 800x600 image a
            // rect at X=800 throws, while X=799 passes and the crop size is left to
            // PortionOfCaptureWindow.
            if (rect.X >= snapshot.CapturedWindowImage.Width || rect.Y >= snapshot.CapturedWindowImage.Height ||
                rect.X < 0 || rect.Y < 0)
                throw new LFCServiceException(CALDADORServiceErrorCode.InvalidOCRRegionExceedsBorder);

            this._snapshot = capture.PortionOfCaptureWindow(snapshot, (int)rect.X,
                (int)rect.Y, (int)rect.Width, (int)rect.Height);

            this.ImageWidth = this._snapshot.CapturedWindowImage.Width;
            this.ImageHeight = this._snapshot.CapturedWindowImage.Height;
        }

        ~SnapshotOCRSource()
        {
            try
            {
                // Deletion errors are swallowed because an exception escaping a finalizer would
                // end the process; a null folder makes Directory.Exists return false.
                if (Directory.Exists(_tempFolder))
                    Directory.Delete(_tempFolder, true);
            }
            catch
            {}
        }
        #endregion

        #region Private Methods And Properties

        /// <summary>
        /// Retrieve the working folder of this OCR job
        /// </summary>
        /// <returns></returns>
        public string GetWorkingDirectory()
        {
            // The folder name is generated once per instance and reused; the directory is
            // recreated if it was removed in between.
            if (string.IsNullOrEmpty(_tempFolder))
                this._tempFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            if (!Directory.Exists(_tempFolder))
                Directory.CreateDirectory(_tempFolder);

            return _tempFolder;
        }

        #endregion

        public override string GetImageFile()
        {
            if (!String.IsNullOrEmpty(this._imageToOcr))
                return this._imageToOcr;

            this.GetWorkingDirectory();
            this._imageToOcr = Path.Combine(_tempFolder, "screenshot.png");
            this._snapshot.CapturedWindowImage.Save(_imageToOcr, ImageFormat.Png);

            return this._imageToOcr;
        }
    }
}
