// Stand-in for the maker's imaging library: an image decoded from a stream with System.Drawing.
using System.Drawing;
using System.IO;

namespace Obnevio.Imaging
{
    public class LfiWriteableBitmap
    {
        /// <exception cref="System.ArgumentException">The stream holds no image that can be decoded.</exception>
        public LfiWriteableBitmap(Stream stream)
        {
            // Decoding the whole image (validateImageData) is what proves the stream is one.
            Image.FromStream(stream, false, true).Dispose();
        }
    }
}
