/*
 * Turns one source image into a cleaned, binarized image through a fixed chain of native calls:
 * read, convert to gray, optionally invert, optionally whiten everything outside detected regions,
 * scale, sharpen, then Otsu adaptive thresholding and write to the destination path. Callers set
 * the public properties and then call Run; the properties are read only while Run executes.
 * Intermediate images are native handles, and each step that makes a new image destroys the one it
 * replaced. When OutputIntermData is set, OutputPix saves each stage into a numbered folder beside
 * the destination file, counted by the shared _step field.
 */
namespace Obnevio.Connector.Service.OCR {
    using System;
    using System.Globalization;
    using System.IO;

    internal class ImageProcessor {
        /// <summary>
        /// Stage counter for OutputPix folder names; it starts at 1, grows only when a stage is
        /// actually written, and is never reset, so a second Run on the same instance continues the
        /// numbering.
        /// </summary>
        private int _step = 1;
        private bool _performScale = true;
        /// <summary>
        /// Applied to both axes in Run; with the default 8 an image 500 pixels wide becomes 4000
        /// wide before the final thresholding.
        /// </summary>
        private float _scaleFactor = 8.0f;
        private bool _performUnsharpMask = true;
        /// <summary>
        /// These two unsharp mask values are also used to sharpen the 4x upsampled copy inside
        /// HighlightROI, not only the main image.
        /// </summary>
        private int _usmHalfwidth = 5;
        private float _usmFract = 2.5f;
        private Negate _negate = Negate.Auto;
        /// <summary>
        /// Compared with the mean fraction of ON pixels on four sample lines of a binarized copy; a
        /// larger mean makes Run invert the gray image.
        /// </summary>
        private float _darkBgThreshold = 0.5f;
        /// <summary>
        /// Flags; any nonzero value turns on HighlightROI, and each set flag adds one RemoveLines
        /// pass there.
        /// </summary>
        private LineRemovalOption _performLineRemoval = LineRemovalOption.Horizontal | LineRemovalOption.Vertical;
        /// <summary>
        /// Line lengths in source pixels; HighlightROI multiplies them by 4 because it works on a
        /// 4x upsampled copy, so 30 becomes a 120-pixel element.
        /// </summary>
        private int _horizonalLineSize = 30;
        private int _verticalLineVSize = 30;

        // Parameters for Otsu threshold
        private int _otsuSx = 4000;
        private int _otsuSy = 4000;
        private int _otsuSmoothx = 0;
        private int _otsuSmoothy = 0;
        /// <summary>
        /// These five values reach only the final thresholding; the Auto negate test in Run passes
        /// its own literal arguments instead.
        /// </summary>
        private float _otsuScoreFract = 0;

        /// <summary>
        /// Only stores the two paths; nothing is checked or opened until Run, which reports an
        /// unreadable source as ErrorRead.
        /// </summary>
        public ImageProcessor(string sourceFile, string destFile) {
            this.SourceImageFile = sourceFile;
            this.DestinationImageFile = destFile;
        }

        /// <summary>
        /// When true, OutputPix writes a copy of each stage, which needs the destination directory
        /// to be writable.
        /// </summary>
        public bool OutputIntermData { get; set; }

        public bool PerformScale {
            get {
                return _performScale;
            }
            set {
                _performScale = value;
            }
        }

        public float ScaleFactor {
            get {
                return _scaleFactor;
            }
            set {
                _scaleFactor = value;
            }
        }

        public bool PerformUnsharpMask {
            get {
                return _performUnsharpMask;
            }
            set {
                _performUnsharpMask = value;
            }
        }

        public int UnsharpMaskHalfWidth {
            get {
                return _usmHalfwidth;
            }
            set {
                _usmHalfwidth = value;
            }
        }

        public float UnsharpMaskFactor {
            get {
                return _usmFract;
            }
            set {
                _usmFract = value;
            }
        }

        public LineRemovalOption PerformLineRemoval {
            get {
                return _performLineRemoval;
            }
            set {
                _performLineRemoval = value;
            }
        }

        public int HorizonalLineSize {
            get {
                return _horizonalLineSize;
            }
            set {
                _horizonalLineSize = value;
            }
        }

        public int VerticalLineSize {
            get {
                return _verticalLineVSize;
            }
            set {
                _verticalLineVSize = value;
            }
        }

        public Negate PerformNegate {
            get {
                return _negate;
            }
            set {
                _negate = value;
            }
        }

        public float DarkBackgroundThreshold {
            get {
                return _darkBgThreshold;
            }
            set {
                _darkBgThreshold = value;
            }
        }

        public int OtsuSx {
            get {
                return _otsuSx;
            }
            set {
                _otsuSx = value;
            }
        }

        public int OtsuSy {
            get {
                return _otsuSy;
            }
            set {
                _otsuSy = value;
            }
        }

        public float OtsuScoreFactor {
            get {
                return _otsuScoreFract;
            }
            set {
                _otsuScoreFract = value;
            }
        }

        public int OtsuSmoothx {
            get {
                return _otsuSmoothx;
            }
            set {
                _otsuSmoothx = value;
            }
        }

        public int OtsuSmoothy {
            get {
                return _otsuSmoothy;
            }
            set {
                _otsuSmoothy = value;
            }
        }

        /// <summary>
        /// OutputPix also names every stage file after this path's file name, so the stage images
        /// keep the source extension and format.
        /// </summary>
        public string SourceImageFile { get; private set; }

        /// <summary>
        /// Its extension decides the output format, and its directory receives the stage folders.
        /// </summary>
        public string DestinationImageFile { get; private set; }

        /// <summary>
        /// Returns OK after writing the binarized result, otherwise the code of the first failing
        /// step; a failed dark-background test is not an error and simply leaves the image
        /// uninverted.
        /// </summary>
        public ImageProcessResult Run() {
            IntPtr pPix = LeptonicaApi.pixRead(SourceImageFile);
            if (pPix == IntPtr.Zero)
                return ImageProcessResult.ErrorRead;

            IntPtr pPixGray = LeptonicaApi.pixConvertRGBToGray(pPix, 0F, 0F, 0F);
            // The color original is freed before the null check, so a failed gray conversion has
            // nothing left to release.
            LeptonicaApi.pixDestroy(ref pPix);

            if (pPixGray == IntPtr.Zero)
                return ImageProcessResult.ErrorConvertGray;
            OutputPix(pPixGray, "ConvertRGBToGray()");

            // Negate.Yes inverts in place by passing the same handle as source and destination.
            if (PerformNegate == Negate.Yes) {
                LeptonicaApi.pixInvert(pPixGray, pPixGray);
            } else if (PerformNegate == Negate.Auto) {
                IntPtr pPixDummy = IntPtr.Zero;
                IntPtr pPixTemp = IntPtr.Zero;

                // The first out handle receives the threshold map and the second the binarized
                // image; only the binarized one is sampled below.
                int result = LeptonicaApi.pixOtsuAdaptiveThreshold(pPixGray, 4000, 4000, 0, 0, 0, out pPixTemp, out pPixDummy);
                if (result == 0) {
                    Pix pixOtsuTemp = PixConvert.ToPix(pPixDummy);
                    // horizontalLine holds an x position for vertical sample lines and
                    // verticalLine a y position for horizontal ones: for a 900 x 600 image,
                    // columns 300 and 600 and rows 200 and 400 are sampled end to end.
                    int horizontalLine = pixOtsuTemp.w / 3;
                    int verticalLine = pixOtsuTemp.h / 3;
                    float avgGrayValue = 0;
                    // On a 1-bit image the line average is the fraction of ON pixels, so the
                    // four-line sum lies in 0 to 4; for example 0.8 + 0.7 + 0.9 + 0.6 = 3.0,
                    // divided by 4 gives 0.75, which exceeds the default 0.5 and triggers
                    // inversion.
                    avgGrayValue += LeptonicaApi.pixAverageOnLine(pPixDummy, horizontalLine, 0, horizontalLine, pixOtsuTemp.h - 1, 1);
                    avgGrayValue += LeptonicaApi.pixAverageOnLine(pPixDummy, 0, verticalLine, pixOtsuTemp.w - 1, verticalLine, 1);
                    avgGrayValue += LeptonicaApi.pixAverageOnLine(pPixDummy, 2 * horizontalLine, 0, 2 * horizontalLine, pixOtsuTemp.h - 1, 1);
                    avgGrayValue += LeptonicaApi.pixAverageOnLine(pPixDummy, 0, 2 * verticalLine, pixOtsuTemp.w - 1, 2 * verticalLine, 1);
                    avgGrayValue /= 4;

                    LeptonicaApi.pixDestroy(ref pPixDummy);
                    LeptonicaApi.pixDestroy(ref pPixTemp);

                    if (avgGrayValue > DarkBackgroundThreshold)
                        LeptonicaApi.pixInvert(pPixGray, pPixGray);
                }
            }
            // The outer stages are saved whether or not their step ran; HighlightROI adds its own
            // stages only when it runs, which shifts later folder numbers.
            OutputPix(pPixGray, "Invert()");

            // It changes the gray image in place, so no handle swap follows.
            if (PerformLineRemoval != 0)
                HighlightROI(pPixGray);
            OutputPix(pPixGray, "HighlightROI()");

            if (PerformScale) {
                // The source handle is freed before the null check, so on failure there is nothing
                // left to release; the unsharp step below follows the same order.
                IntPtr pPixScaled = LeptonicaApi.pixScaleGrayLI(pPixGray, ScaleFactor, ScaleFactor);
                LeptonicaApi.pixDestroy(ref pPixGray);
                if (pPixScaled == IntPtr.Zero)
                    return ImageProcessResult.ErrorScale;
                pPixGray = pPixScaled;
            }
            OutputPix(pPixGray, "Scale()");

            if (PerformUnsharpMask) {
                IntPtr pPixUnsharpMask = LeptonicaApi.pixUnsharpMaskingGray(pPixGray, UnsharpMaskHalfWidth, UnsharpMaskFactor);
                LeptonicaApi.pixDestroy(ref pPixGray);
                if (pPixUnsharpMask == IntPtr.Zero)
                    return ImageProcessResult.ErrorUnsharpMask;
                pPixGray = pPixUnsharpMask;
            }
            OutputPix(pPixGray, "Unsharp()");

            IntPtr pPixOtsu = IntPtr.Zero;
            IntPtr pPixDummy2 = IntPtr.Zero;
            // Here the threshold map goes to pPixDummy2 and the binarized image to pPixOtsu, the
            // reverse of the variable roles in the Auto test above.
            int rc = LeptonicaApi.pixOtsuAdaptiveThreshold(pPixGray, this.OtsuSx, this.OtsuSy, this.OtsuSmoothx, this.OtsuSmoothy, this.OtsuScoreFactor, out pPixDummy2, out pPixOtsu);
            if (rc != 0) {
                LeptonicaApi.pixDestroy(ref pPixGray);
                return ImageProcessResult.ErrorOtsuBinarize;
            }

            LeptonicaApi.pixDestroy(ref pPixDummy2);
            LeptonicaApi.pixDestroy(ref pPixGray);
            // A nonzero return means the write failed; quality 0 and progressive 0 ask for the
            // library's default JPEG quality and baseline encoding.
            if (LeptonicaApi.pixWriteImpliedFormat(DestinationImageFile, pPixOtsu, 0, 0) != 0) {
                LeptonicaApi.pixDestroy(ref pPixOtsu);
                return ImageProcessResult.ErrorSave;
            }

            LeptonicaApi.pixDestroy(ref pPixOtsu);
            return ImageProcessResult.OK;
        }

        #region Private functions

        /// <summary>
        /// Returns a new image with long dark strokes along the element direction whitened, or
        /// IntPtr.Zero if the closing fails; the caller owns the result and keeps its own input
        /// when Zero comes back.
        /// </summary>
        private IntPtr RemoveLines(IntPtr pPixGray, int hsize, int vsize) {
            // Gray closing with a long thin element keeps only dark runs at least that long, so a
            // 120 x 1 element keeps horizontal rules and turns shorter strokes white.
            IntPtr pPixClose = LeptonicaApi.pixCloseGray(pPixGray, hsize, vsize);
            if (pPixClose != IntPtr.Zero) {
                IntPtr pPixInv = LeptonicaApi.pixInvert(IntPtr.Zero, pPixClose);
                // Adding the inverted closing brightens exactly where the closing stayed dark,
                // saturating line pixels to white while near-white areas of the closing add almost
                // nothing.
                IntPtr pPixLineRemoved = LeptonicaApi.pixAddGray(IntPtr.Zero, pPixGray, pPixInv);
                // A 3 x 1 or 1 x 3 opening along the line axis, picked by the larger size, is
                // applied only inside the line mask built next.
                IntPtr pPixOpen2 = hsize > vsize ? LeptonicaApi.pixOpenGray(pPixLineRemoved, 3, 1) : LeptonicaApi.pixOpenGray(pPixLineRemoved, 1, 3);
                // Closing pixels below 210 become ON, marking where lines were found;
                // pixCombineMasked copies the opened pixels into the result only there.
                IntPtr pPixBinLine = LeptonicaApi.pixThresholdToBinary(pPixClose, 210);
                LeptonicaApi.pixCombineMasked(pPixLineRemoved, pPixOpen2, pPixBinLine);

                LeptonicaApi.pixDestroy(ref pPixClose);
                LeptonicaApi.pixDestroy(ref pPixInv);
                LeptonicaApi.pixDestroy(ref pPixOpen2);
                LeptonicaApi.pixDestroy(ref pPixBinLine);
                return pPixLineRemoved;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Whitens the gray image everywhere except inside the rectangles cleared for the indices
        /// from PixCC.ExcludeLargestCCs, working on a 4x upsampled edge map and shrinking back for
        /// the final mask. An early failure returns with pPix unchanged.
        /// </summary>
        private void HighlightROI(IntPtr pPix) {
            IntPtr pPixTrunk = LeptonicaApi.pixScaleGrayLI(pPix, 4, 4);
            if (pPixTrunk == IntPtr.Zero)
                return;

            IntPtr pPixTrunkUSM = LeptonicaApi.pixUnsharpMaskingGray(pPixTrunk, UnsharpMaskHalfWidth, UnsharpMaskFactor);
            LeptonicaApi.pixDestroy(ref pPixTrunk);
            if (pPixTrunkUSM == IntPtr.Zero)
                return;

            // Subtracting a 3 x 3 gray erosion from the sharpened image leaves high values only at
            // intensity edges; the inversion after it makes edges dark on a white field for
            // RemoveLines.
            IntPtr pPixTrunkErode = LeptonicaApi.pixErodeGray(pPixTrunkUSM, 3, 3);
            if (pPixTrunkErode == IntPtr.Zero) {
                LeptonicaApi.pixDestroy(ref pPixTrunkUSM);
                return;
            }

            IntPtr pPixEdge = LeptonicaApi.pixSubtractGray(IntPtr.Zero, pPixTrunkUSM, pPixTrunkErode);
            LeptonicaApi.pixDestroy(ref pPixTrunkUSM);
            LeptonicaApi.pixDestroy(ref pPixTrunkErode);
            if (pPixEdge == IntPtr.Zero)
                return;
            LeptonicaApi.pixInvert(pPixEdge, pPixEdge);
            OutputPix(pPixEdge, "HighlightROI() Edge");

            if ((PerformLineRemoval & LineRemovalOption.Horizontal) == LineRemovalOption.Horizontal) {
                // Scaled by 4 to match the upsampled copy; when both flags are set, the vertical
                // pass runs on the already cleaned result.
                int hsize = Convert.ToInt32(HorizonalLineSize * 4);
                IntPtr pPixLineRemoved = RemoveLines(pPixEdge, hsize, 1);
                if (pPixLineRemoved != IntPtr.Zero) {
                    LeptonicaApi.pixDestroy(ref pPixEdge);
                    pPixEdge = pPixLineRemoved;
                }
            }

            if ((PerformLineRemoval & LineRemovalOption.Vertical) == LineRemovalOption.Vertical) {
                int vsize = Convert.ToInt32(VerticalLineSize * 4);
                IntPtr pPixLineRemoved = RemoveLines(pPixEdge, 1, vsize);
                if (pPixLineRemoved != IntPtr.Zero) {
                    LeptonicaApi.pixDestroy(ref pPixEdge);
                    pPixEdge = pPixLineRemoved;
                }
            }
            OutputPix(pPixEdge, "HighlightROI() RemoveLines");

            // Pixels below 250, anything not almost white, become ON; the inversion then makes the
            // non-edge areas the foreground for the 8-connected component search.
            IntPtr pPixBinEdge = LeptonicaApi.pixThresholdToBinary(pPixEdge, 250);
            LeptonicaApi.pixDestroy(ref pPixEdge);

            // connected component analysis
            LeptonicaApi.pixInvert(pPixBinEdge, pPixBinEdge);
            OutputPix(pPixBinEdge, "HighlightROI() BinaryEdge");

            Pix pixBinEdge = PixConvert.ToPix(pPixBinEdge);
            IntPtr pPixa = IntPtr.Zero;
            IntPtr boxa = LeptonicaApi.pixConnCompPixa(pPixBinEdge, ref pPixa, 8);

            // New zero-filled 8-bit mask at the upsampled size, set to 255 everywhere because
            // every pixel is at least 0; the listed rectangles are then cleared back to 0.
            IntPtr pixIncluded = LeptonicaApi.pixCreate(pixBinEdge.w, pixBinEdge.h, 8);
            LeptonicaApi.pixThresholdToValue(pixIncluded, pixIncluded, 0, 255);

            int[] excludedCCs = PixCC.ExcludeLargestCCs(PixConvert.ToBoxes(boxa));
            IntPtr[] pixaList = PixConvert.ToPixesPtr(boxa);
            foreach (int i in excludedCCs)
                LeptonicaApi.pixClearInRect(pixIncluded, pixaList[i]);

            LeptonicaApi.boxaDestroy(ref boxa);
            LeptonicaApi.pixaDestroy(ref pPixa);
            LeptonicaApi.pixDestroy(ref pPixBinEdge);
            // Shrinking by 0.25 restores the original size, e.g. 4000 x 3200 back to 1000 x 800;
            // every pixel at or below 250 is then forced to 0, so a block touched even partly by a
            // cleared rectangle counts as kept.
            IntPtr pPixNoNoise = LeptonicaApi.pixScaleGrayLI(pixIncluded, 0.25F, 0.25F);
            LeptonicaApi.pixThresholdToValue(pPixNoNoise, pPixNoNoise, 250, 0);
            LeptonicaApi.pixDestroy(ref pixIncluded);
            OutputPix(pPixNoNoise, "HighlightROI() RemoveNoise");

            // Gray erosion takes the 5 x 5 minimum, growing each zero region by two pixels on
            // every side.
            IntPtr pPixROIMask = LeptonicaApi.pixErodeGray(pPixNoNoise, 5, 5);
            LeptonicaApi.pixDestroy(ref pPixNoNoise);
            OutputPix(pPixROIMask, "HighlightROI() ROIMask");

            // Saturating addition turns pixels under 255 white and leaves pixels under 0
            // unchanged, so only the kept regions keep their gray content in the caller's image.
            LeptonicaApi.pixAddGray(pPix, pPix, pPixROIMask);
            LeptonicaApi.pixDestroy(ref pPixROIMask);
        }

        /// <summary>
        /// Writes pPix to a folder named from the step and label beside the destination, e.g. the
        /// first stage goes to "01 - ConvertRGBToGray()"; the write result is not checked and the
        /// step advances anyway.
        /// </summary>
        private void OutputPix(IntPtr pPix, string subfolder) {
            if (OutputIntermData) {
                string stepIndex = _step.ToString("D2", CultureInfo.InvariantCulture);
                string folderName = stepIndex + " - " + subfolder;

                string destOutputDir = Path.Combine(Path.GetDirectoryName(this.DestinationImageFile), folderName);
                if (!Directory.Exists(destOutputDir))
                    Directory.CreateDirectory(destOutputDir);

                string filename = Path.GetFileName(this.SourceImageFile);
                string path = Path.Combine(destOutputDir, filename);
                LeptonicaApi.pixWriteImpliedFormat(path, pPix, 0, 0);

                _step++;
            }
        }
        #endregion Private functions
    }
}
