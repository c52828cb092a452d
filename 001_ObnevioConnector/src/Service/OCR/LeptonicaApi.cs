/*
 * Declares native image-processing functions as static P/Invoke entry points with the C calling
 * convention, loaded from one library found under a relative x64 path. Images, component arrays
 * and boxes cross the boundary as opaque IntPtr handles allocated on the native side. A caller
 * owns each handle it receives and releases it with the matching destroy function, which takes the
 * handle by ref so the library can clear it. Strings marshal with the default ANSI setting, and
 * out or ref parameters carry extra results back.
 */
namespace Obnevio.Connector.Service.OCR {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No state and no error translation: failures surface as IntPtr.Zero handles or nonzero int
    /// codes returned straight from the library.
    /// </summary>
    internal class LeptonicaApi {
        #region Leptonica
        /// <summary>
        /// Returns IntPtr.Zero when the file cannot be read or decoded, which Run reports as
        /// ErrorRead.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixRead(string filename);

        /// <summary>
        /// When all three weights are 0, as Run passes them, the library applies its own default
        /// weights.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixConvertRGBToGray(IntPtr pix, float rwt, float gwt, float bwt);

        /// <summary>
        /// IntPtr.Zero as the first argument yields a new inverted image; passing the source handle
        /// twice inverts in place, as Run and HighlightROI do.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixInvert(IntPtr pix, IntPtr pix2);

        /// <summary>
        /// sx and sy are tile sizes, smoothx and smoothy smooth the per-tile thresholds, and
        /// scorefract adjusts how each Otsu threshold is picked; returns 0 on success with the
        /// threshold map in ppixth and the 1-bit result in ppixd.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixOtsuAdaptiveThreshold(IntPtr pix, int sx, int sy, int smoothx, int smoothy, float scorefract, out IntPtr ppixth, out IntPtr ppixd);

        /// <summary>
        /// Releases the caller's reference and sets the handle to IntPtr.Zero, so a second call on
        /// the same variable does nothing.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void pixDestroy(ref IntPtr pix);

        /// <summary>
        /// Linear-interpolated gray scaling; factors above 1 enlarge and below 1 shrink, as
        /// HighlightROI does with 4 and then 0.25.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixScaleGrayLI(IntPtr pix, float xscale, float yscale);

        /// <summary>
        /// halfwidth sets the blur size and fract how much of the difference from the blur is added
        /// back.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixUnsharpMaskingGray(IntPtr pix, int halfwidth, float fract);

        /// <summary>
        /// The format argument decides the encoding, independent of the file name.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixWrite(string filename, IntPtr handle, LeptImageFormat format);

        /// <summary>
        /// modestr "w" writes a new file, "a" appends the image as a further page.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixWriteTiff(string filename, IntPtr pix, LeptImageFormat comptype, string modestr);

        /// <summary>
        /// Format follows the file extension; quality and progressive matter only for JPEG output.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixWriteImpliedFormat(string filename, IntPtr pix, int quality, int progressive);

        /// <summary>
        /// The line must be horizontal or vertical and factor is the sampling step; on a 1-bit
        /// image the result is the fraction of ON pixels, which Run's dark-background test relies
        /// on.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern float pixAverageOnLine(IntPtr pix, int x1, int y1, int x2, int y2, int factor);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixDisplayWrite(IntPtr pixs, int reduction);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixDisplayWriteFormat(IntPtr pixs, int reduction, LeptImageFormat format);

        /// <summary>
        /// Converts a 1-bit image to 8-bit gray at half size.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixScaleToGray2(IntPtr pix);

        /// <summary>
        /// Applies up to four successive 2x rank reductions to a 1-bit image; each level is the
        /// rank threshold for that step, and a level of 0 stops the cascade.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixReduceRankBinaryCascade(IntPtr pix, int level1, int level2, int level3, int level4);

        /// <summary>
        /// Binary morphology with a rectangular brick; pixd of IntPtr.Zero gives a new image and
        /// pixd equal to pixs works in place, a convention shared by the other pixd functions here.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixOpenBrick(IntPtr pixd, IntPtr pixs, int hsize, int vsize);

        /// <summary>
        /// factor must be a power of two.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixExpandBinaryPower2(IntPtr pix, int factor);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixCloseSafeBrick(IntPtr pixd, IntPtr pixs, int hsize, int vsize);

        /// <summary>
        /// Grows the seed into the mask with connectivity 4 or 8.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixSeedfillBinary(IntPtr pixd, IntPtr pixs, IntPtr pixm, int connectivity);

        /// <summary>
        /// Pixelwise logic on two 1-bit images; pixSubtract clears in pixs1 the pixels that are ON
        /// in pixs2.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixAnd(IntPtr pixd, IntPtr pixs1, IntPtr pixs2);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixXor(IntPtr pixd, IntPtr pixs1, IntPtr pixs2);

        /// <summary>
        /// pempty is set to 1 when the image has no ON pixels, else 0; the return value is only the
        /// error code.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixZero(IntPtr pixd, ref int pempty);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixMorphCompSequence(IntPtr pixs, string sequence, int dispsep);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixSubtract(IntPtr pixd, IntPtr pixs1, IntPtr pixs2);

        /// <summary>
        /// Runs the operation sequence on each connected component at least minw by minh, returning
        /// their boxes through pboxa.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixMorphSequenceByComponent(IntPtr pixs, string sequence, int connectivity, int minw, int minh, ref IntPtr pboxa);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixMorphSequence(IntPtr pixs, string sequence, int dispsep);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixGetOuterBordersPtaa(IntPtr pixs);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixRenderRandomCmapPtaa(IntPtr pix, IntPtr ptaa, int polyflag, int width, int closeflag);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixGetColormap(IntPtr pix);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixcmapResetColor(IntPtr cmap, int index, int rval, int gval, int bval);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixDisplayWithTitle(IntPtr pixs, int x, int y, string title, int dispflag);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixOr(IntPtr pixd, IntPtr pixs1, IntPtr pixs2);

        /// <summary>
        /// Returns a box array of the components, with connectivity 4 or 8; the pixa variant also
        /// fills ppixa, and HighlightROI destroys both results with boxaDestroy and pixaDestroy.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixConnComp(IntPtr pixs, ref IntPtr ppixa, int connectivity);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixConnCompBB(IntPtr pixs, int connectivity);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixConnCompPixa(IntPtr pixs, ref IntPtr ppixa, int connectivity);

        /// <summary>
        /// Keeps components by width and height under the chosen type and relation; pchanged
        /// reports whether anything was removed.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixSelectBySize(IntPtr pixs, int width, int height, int connectivity, int type, int relation, ref int pchanged);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ptaaDestroy(ref IntPtr pptaa);

        /// <summary>
        /// Gray morphology with an hsize by vsize rectangle: erosion takes the local minimum,
        /// dilation the maximum, and opening and closing combine the two.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixCloseGray(IntPtr pixs, int hsize, int vsize);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixOpenGray(IntPtr pixs, int hsize, int vsize);

        /// <summary>
        /// Sums clip at the maximum value instead of wrapping, which HighlightROI relies on to
        /// force masked pixels white.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixAddGray(IntPtr pixd, IntPtr pixs1, IntPtr pixs2);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixDilateGray(IntPtr pixd, int hsize, int vsize);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixErodeGray(IntPtr pixd, int hsize, int vsize);

        /// <summary>
        /// Each destroy function releases its handle and clears it, like pixDestroy.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void numaDestroy(ref IntPtr pna);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void boxaDestroy(ref IntPtr pboxa);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void pixaDestroy(ref IntPtr ppixa);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixGetGrayHistogram(IntPtr pixs, int factor);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixGetCmapHistogram(IntPtr pixs, int factor);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixConvertRGBToColormap(IntPtr pixs, int factor);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixCloseBrick(IntPtr pixd, IntPtr pixs, int hsize, int vsize);

        /// <summary>
        /// Differences clip at 0, so the edge map in HighlightROI has no negative values.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixSubtractGray(IntPtr pixd, IntPtr pixs1, IntPtr pixs2);

        /// <summary>
        /// With setval above threshval, every pixel at least threshval becomes setval; with setval
        /// below it, every pixel at most threshval does; HighlightROI uses both forms.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixThresholdToValue(IntPtr pixd, IntPtr pixs, int threshval, int setval);

        /// <summary>
        /// The first argument is the source; pixels below threshval become 1 in the new 1-bit image
        /// and the rest 0.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixThresholdToBinary(IntPtr pixd, int threshval);

        /// <summary>
        /// Copies pixs into pixd wherever the 1-bit mask pixm is ON, changing pixd in place.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixCombineMasked(IntPtr pixd, IntPtr pixs, IntPtr pixm);

        /// <summary>
        /// flag chooses whether the pixa takes, copies or clones the image.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixaAddPix(IntPtr pixa, IntPtr pix, int flag);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixClearAll(IntPtr pix);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixHolesByFilling(IntPtr pix, int connectivity);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixaDisplay(IntPtr pix, int w, int h);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixaRemovePix(IntPtr pix, int index);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixScaleBinary(IntPtr pix, float scaleX, float scaleY);

        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixDilateBrick(IntPtr pixd, IntPtr pixs, int hsize, int vsize);

        /// <summary>
        /// Maps 1-bit pixels to 8-bit: 0 becomes val0 and 1 becomes val1.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixConvert1To8(IntPtr pixd, IntPtr pixs, byte val0, byte val1);

        /// <summary>
        /// Returns a zero-filled image of the given depth; HighlightROI asks for 8 bits.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr pixCreate(int width, int height, int depth);

        /// <summary>
        /// Sets the pixels inside the box to 0.
        /// </summary>
        [DllImport("x64\\liblept172.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int pixClearInRect(IntPtr pix, IntPtr box);
        #endregion
    }
}
