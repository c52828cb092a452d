using System.Linq;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Base class for all images from different sources
    /// </summary>
    internal abstract class OCRSource
    {
        #region Protected Constructor
        /// <summary>
        /// Only derived sources can be created. They must set ImageWidth and ImageHeight, because
        /// OCROutput scales word positions by them and zero collapses every rectangle.
        /// </summary>
        protected OCRSource()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// image width (in pixel)
        /// </summary>
        public int ImageWidth { get; set; }
        /// <summary>
        /// image height (in pixel)
        /// </summary>
        public int ImageHeight { get; set; }
        #endregion

        #region Functions
        /// <summary>
        /// Get a file path that can be used as the input of OCR engin
        /// </summary>
        /// <returns>file path to be used</returns>
        public abstract string GetImageFile();
        #endregion
    }

}
