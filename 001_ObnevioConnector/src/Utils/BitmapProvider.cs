/*
 * Exposes a bitmap's pixels as ARGB integers through IImageProvider, with sub-region clones that
 * share one pixel table built from the source image. The first Clone call builds the table and
 * gives each clone the table plus its offset into the source, so GetValue reads clone-relative
 * coordinates from the full-image table. GetValue needs that table, so it works only after Clone
 * has run at least once.
 */
using System;
using System.Drawing;
using Obnevio.Connector.Service;

namespace Obnevio.Connector.Utils
{
    public class BitmapProvider : IImageProvider<Bitmap, int>, IDisposable
    {
        private Bitmap _image;
        /// <summary>
        /// Indexed [y, x] over the whole source image and shared by every clone.
        /// </summary>
        private int[,] _lookupTable;
        /// <summary>
        /// This provider's position inside the source image; the source itself covers its full size
        /// at the origin.
        /// </summary>
        private Rectangle _rect;

        public BitmapProvider(Bitmap image)
        {
            _image = image;
            int h = image.Height;
            int w = image.Width;
            _rect = new Rectangle(0, 0, w, h);
        }

        private BitmapProvider(Bitmap image, int[,] lookupTable, Rectangle rect)
        {
            _image = image;
            _lookupTable = lookupTable;
            _rect = rect;
        }

        private void InitializeLookupTable(int width, int height)
        {
            if (_lookupTable != null)
                return;
            // Filled with one GetPixel call per pixel, so this cost is paid only on the first
            // Clone.
            _lookupTable = new int[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    _lookupTable[y, x] = _image.GetPixel(x, y).ToArgb();
                }
            }
        }

        public Bitmap Data
        {
            get { return _image; }
        }

        public int Width
        {
            get { return _image.Width; }
        }

        public int Height
        {
            get { return _image.Height; }
        }

        public IImageProvider<Bitmap, int> Clone(Rectangle rect)
        {
            InitializeLookupTable(this.Width, this.Height);
            var cloneBitmap = _image.Clone(rect, _image.PixelFormat);
            // Offsets add up: cloning at (2,3) from a clone at (10,5) gives (12,8), so the new
            // clone's GetValue(0,0) reads table[8,12].
            return new BitmapProvider(cloneBitmap, _lookupTable, new Rectangle(rect.X + _rect.X, rect.Y + _rect.Y, rect.Width, rect.Height));
        }

        public int GetValue(int x, int y)
        {
            return _lookupTable[y + _rect.Y, x + _rect.X];
        }


        /// <summary>
        /// Disposes only this provider's bitmap; the shared table stays usable by the other
        /// providers.
        /// </summary>
        public void Dispose()
        {
            _image.Dispose();
        }
    }
}
