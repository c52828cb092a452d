using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
namespace Obnevio.Connector.Utils
{
    /// <summary>
    /// Contains utils that detecting and calculating screen pixcels
    /// </summary>
    internal class ScreenColorDetecterUtil
    {
        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int BitBlt(IntPtr hDC, int x, int y, int nWidth, int nHeight, IntPtr hSrcDC, int xSrc, int ySrc, int dwRop);

        /// <summary>
        /// Returns true if the background in the given window rect is considered to be dark, or false if 
        /// the background is light.
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsDarkBackground(Rect rect)
        {
            // Convert.ToInt32 rounds to the nearest integer, with halves going to even. The
            // rectangle is taken in screen pixels.
            int x = Convert.ToInt32(rect.Left);
            int y = Convert.ToInt32(rect.Top);
            int nWidth = Convert.ToInt32(rect.Width);
            int nHeight = Convert.ToInt32(rect.Height);

            // An area with zero width or height counts as light.
            if (nWidth == 0 || nHeight == 0)
            {
                return false;
            }

            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(nWidth, nHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (System.Drawing.Graphics memoryGrahics = System.Drawing.Graphics.FromImage(bmp))
            {
                // The window handle IntPtr.Zero yields the desktop, so the copy reads whatever is
                // on screen at x, y into the bitmap's origin.
                using (System.Drawing.Graphics dc = System.Drawing.Graphics.FromHwnd(IntPtr.Zero) /* creates dc for desktop window*/)
                {

                    IntPtr dcHandle = dc.GetHdc();
                    IntPtr imagedcHandle = memoryGrahics.GetHdc();

                    var ret = BitBlt(imagedcHandle, 0, 0, nWidth, nHeight, dcHandle, x, y, (int)System.Drawing.CopyPixelOperation.SourceCopy);

                    // Both handles are released before the pixels are read.
                    memoryGrahics.ReleaseHdc();
                    dc.ReleaseHdc();
                }
            }

            int darkColorCount = 0;
            int lightColorCount = 0;

            for (int i = 0; i < nWidth; ++i)
            {
                for (int j = 0; j < nHeight; ++j)
                {
                    if (IsDarkColor(bmp.GetPixel(i, j)))
                    {
                        darkColorCount++;
                    }
                    else
                    {
                        lightColorCount++;
                    }
                }
            }

            // A tie counts as light.
            return darkColorCount > lightColorCount;
        }

        /// <summary>
        /// Determine if the given color is on the darker spectrum of the whole color spectrum.
        /// </summary>
        /// <param name="curColor">An input color</param>
        /// <returns>Whether the given color is dark color</returns>
        private static bool IsDarkColor(System.Drawing.Color curColor)
        {
            // The luma weights give brightness from 0 to 255, and PV is its darkness from 0 to 1.
            // Pure red gives 0.701, which is dark, while grey 128 gives 0.498, which is light.
            double PV = 1 - (0.299 * curColor.R + 0.587 * curColor.G + 0.114 * curColor.B) / 255;
            return PV > 0.5;
        }
    }
}
