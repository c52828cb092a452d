/*
 * Declares OCR image processing results and options, and plain structs that mirror native image
 * structures field by field for marshalling.
 */
using System;
using Obnevio.Connector.Utils;

namespace Obnevio.Connector.Service.OCR
{
    internal enum ImageProcessResult
    {
        /// <summary>
        /// OK is 0, so default(ImageProcessResult) is OK; every other member is an Error value.
        /// </summary>
        OK,
        ErrorRead,
        ErrorConvertGray,
        ErrorInvert,
        ErrorAdaptiveThreshold,
        ErrorInvertAuto,
        ErrorScale,
        ErrorUnsharpMask,
        ErrorOtsuBinarize,
        ErrorSave,
        ErrorHLineRemoval,
        ErrorVLineRemoval,
        ErrorGetThreshold
    }

    [Flags]
    public enum LineRemovalOption
    {
        None = 0,
        Horizontal = 1,
        Vertical = 1 << 1
    }

    public enum Negate
    {
        [LFCDescription("InvertImg_No")]
        No,
        [LFCDescription("InvertImg_Yes")]
        Yes,
        [LFCDescription("InvertImg_Auto")]
        Auto
    }

    /// <summary>
    /// Unlike LineRemovalOption, OCROutputPart has no 0 member; Text | Confidence is 1 | 4 = 5.
    /// </summary>
    [Flags]
    public enum OCROutputPart
    {
        Text = 1,
        Intermedia = 1 << 1,
        Confidence = 1 << 2
    }

    /// <summary>
    /// Structs use sequential layout, so field order, types and signedness fix the byte layout:
    /// refcount is uint here and in Boxa, but int in NumA, Pix, Pixa and Pta.
    /// </summary>
    internal struct Box
    {
        public int x;
        public int y;
        public int w;
        public int h;
        public uint refcount;
    }

    internal struct Boxa
    {
        public int n;
        public int nalloc;
        public uint refcount;
        public IntPtr box;
    }

    /// <summary>
    /// nalloc comes before n here, the reverse of Boxa, Pixa, Pta and Ptaa; keep the order as
    /// written.
    /// </summary>
    internal struct NumA
    {
        public int nalloc;
        public int n;
        public int refcount;
        public float startx;
        public float delx;
        public IntPtr array;
    }

    /// <summary>
    /// IntPtr fields are pointer-sized, so the struct is larger in a 64-bit process than in a
    /// 32-bit one.
    /// </summary>
    internal struct Pix
    {
        public int w;
        public int h;
        public int d;
        public int wpl;
        public int refcount;
        public int xres;
        public int yres;
        public int informat;
        public IntPtr text;
        public IntPtr colormap;
        public IntPtr data;
    }

    internal struct PixColormap
    {
        public int depth;
        public int nalloc;
        public int n;
    }

    internal struct Pixa
    {
        public int n;
        public int nalloc;
        public int refcount;
        public IntPtr pix;
        public IntPtr boxa;
    }

    internal struct Pta
    {
        public int n;
        public int nalloc;
        public int refcount;
        public IntPtr x;
        public IntPtr y;
    }

    internal struct Ptaa
    {
        public int n;
        public int nalloc;
        public IntPtr pta;
    }
}
