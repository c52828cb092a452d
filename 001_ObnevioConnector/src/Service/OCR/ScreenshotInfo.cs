using Obnevio.Connector.Utils;
using System.Drawing.Imaging;

namespace Obnevio.Connector.Service.OCR
{
    /// <summary>
    /// Encapsulating the information of a screenshot
    /// </summary>
    public class ScreenshotInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="snapshot"></param>
        public ScreenshotInfo(WindowSnapshot snapshot)
        {
            this.WindowScreenshot = snapshot;
            this.SeparateIntoPages = false;
            this.HeightOfEachPage = 0;
        }

        /// <summary>
        /// This object owns the captured image and disposes it when finalized. Anyone else still
        /// holding the same snapshot loses the image at that point.
        /// </summary>
        ~ScreenshotInfo()
        {
            if (WindowScreenshot != null && WindowScreenshot.CapturedWindowImage != null)
            {
                WindowScreenshot.CapturedWindowImage.Dispose();
            }
        }

        /// <summary>
        /// Window snapshot
        /// </summary>
        public WindowSnapshot WindowScreenshot { get; private set; }
        
        /// <summary>
        /// Whether to separate into pages, can affect the OCR result
        /// </summary>
        public bool SeparateIntoPages { get; set; }
        
        /// <summary>
        /// Height of each page, if separated
        /// </summary>
        public int HeightOfEachPage { get; set; }

        /// <summary>
        /// Get the calculated height if the source need to be optimized for OCR purpose
        /// </summary>
        /// <returns>The calculated height</returns>
        public int GetCalculatedOptimizedHeight()
        {
            // An explicit page height wins. Images up to 2000 high are used as they are. Taller
            // ones get a page height between 1000 and 2000.
            int suggestedHeight = this.HeightOfEachPage;
            int height = this.WindowScreenshot.CapturedWindowImage.Height;
            if (suggestedHeight > 0)
            {
                return suggestedHeight;
            }
            
            int heightLimit = 2000;
            if (height <= heightLimit)
            {
                return height;
            }
            
            // keep lowering the page height while the remainder grows
            int remain = height % heightLimit;
            for(int imgHeightCandidate = heightLimit - 1; imgHeightCandidate >= 1000; imgHeightCandidate--)
            {
                int mod = height % imgHeightCandidate;
                if (mod <= remain)
                {
                    break;
                }
                heightLimit = imgHeightCandidate;
                remain = mod;
            }
            return heightLimit;
        }
    }
}
