// Stand-in for the Tesseract .NET wrapper (not served by NuGet): the engine, page and image calls the OCR engine makes, done by Debian's libtesseract and Leptonica.
using System;
using System.Runtime.InteropServices;

namespace Tesseract
{
    /// <summary>
    /// Tesseract's own numbers, as the OCR parameters file holds them; no caller names a member.
    /// </summary>
    public enum EngineMode
    {
    }

    public enum PageSegMode
    {
    }

    /// <summary>
    /// A Leptonica image read from a file.
    /// </summary>
    public sealed class Pix : IDisposable
    {
        private IntPtr _handle;

        private Pix(IntPtr handle)
        {
            _handle = handle;
        }

        internal IntPtr Handle
        {
            get { return _handle; }
        }

        public static Pix LoadFromFile(string filename)
        {
            IntPtr handle = Native.pixRead(filename);
            if (handle == IntPtr.Zero)
                throw new System.IO.IOException("Failed to load image '" + filename + "'.");
            return new Pix(handle);
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                Native.pixDestroy(ref _handle);
        }
    }

    /// <summary>
    /// One Tesseract instance with its trained data loaded.
    /// </summary>
    public sealed class TesseractEngine : IDisposable
    {
        private IntPtr _handle;

        /// <param name="datapath">the tessdata folder holding "&lt;language&gt;.traineddata"</param>
        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            _handle = Native.TessBaseAPICreate();
            if (Native.TessBaseAPIInit2(_handle, datapath, language, (int)engineMode) != 0)
            {
                Dispose();
                throw new InvalidOperationException("Failed to initialise tesseract engine for '" + language + "' in '" + datapath + "'.");
            }
        }

        /// <summary>
        /// Recognizes the image; the results stay in the engine until the page is disposed.
        /// </summary>
        public Page Process(Pix image, PageSegMode pageSegMode)
        {
            Native.TessBaseAPISetPageSegMode(_handle, (int)pageSegMode);
            Native.TessBaseAPISetImage2(_handle, image.Handle);
            if (Native.TessBaseAPIRecognize(_handle, IntPtr.Zero) != 0)
                throw new InvalidOperationException("Failed to recognise image.");
            return new Page(_handle);
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
                Native.TessBaseAPIDelete(_handle);
            _handle = IntPtr.Zero;
        }
    }

    public sealed class Page : IDisposable
    {
        private readonly IntPtr _engine;

        internal Page(IntPtr engine)
        {
            _engine = engine;
        }

        /// <summary>
        /// The page's hOCR inside an html document (xhtml with an xml declaration when asked).
        /// </summary>
        public string GetHOCRText(int pageNum, bool useXHtml)
        {
            IntPtr text = Native.TessBaseAPIGetHOCRText(_engine, pageNum);
            string hocr = PtrToUtf8(text);
            Native.TessDeleteText(text);
            return (useXHtml ? "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" : "")
                + "<html xmlns=\"http://www.w3.org/1999/xhtml\">\n<head><title></title></head>\n<body>\n" + hocr + "</body>\n</html>\n";
        }

        /// <summary>
        /// Mean word confidence, 0 to 1.
        /// </summary>
        public float GetMeanConfidence()
        {
            return Native.TessBaseAPIMeanTextConf(_engine) / 100f;
        }

        public void Dispose()
        {
            Native.TessBaseAPIClear(_engine);
        }

        private static string PtrToUtf8(IntPtr text)
        {
            if (text == IntPtr.Zero)
                return string.Empty;
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0)
                length++;
            byte[] bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }

    internal static class Native
    {
        private const string Tess = "libtesseract.so.5";
        private const string Lept = "liblept.so.5";

        [DllImport(Tess)] public static extern IntPtr TessBaseAPICreate();
        [DllImport(Tess)] public static extern int TessBaseAPIInit2(IntPtr handle, string datapath, string language, int oem);
        [DllImport(Tess)] public static extern void TessBaseAPISetPageSegMode(IntPtr handle, int mode);
        [DllImport(Tess)] public static extern void TessBaseAPISetImage2(IntPtr handle, IntPtr pix);
        [DllImport(Tess)] public static extern int TessBaseAPIRecognize(IntPtr handle, IntPtr monitor);
        [DllImport(Tess)] public static extern IntPtr TessBaseAPIGetHOCRText(IntPtr handle, int pageNumber);
        [DllImport(Tess)] public static extern int TessBaseAPIMeanTextConf(IntPtr handle);
        [DllImport(Tess)] public static extern void TessBaseAPIClear(IntPtr handle);
        [DllImport(Tess)] public static extern void TessBaseAPIDelete(IntPtr handle);
        [DllImport(Tess)] public static extern void TessDeleteText(IntPtr text);
        [DllImport(Lept)] public static extern IntPtr pixRead(string filename);
        [DllImport(Lept)] public static extern void pixDestroy(ref IntPtr pix);
    }
}
