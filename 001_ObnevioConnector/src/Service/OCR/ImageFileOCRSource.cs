/*
 * Wraps an image file path as an OCR source; the constructor opens the file once only to record
 * its pixel width and height, and GetImageFile hands back the same path.
 */
using System.Drawing;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Encapsulating an image file to be OCR'ed
    /// </summary>
    internal class ImageFileOCRSource : OCRSource
    {
        private string _image;
        
        public ImageFileOCRSource(string sourceFile)
        {
            this._image = sourceFile;
            using (var img = Image.FromFile(this._image))
            {
                this.ImageWidth = img.Width;
                this.ImageHeight = img.Height;
            }
        }

        public override string GetImageFile()
        {
            return this._image;
        }
    }
}
