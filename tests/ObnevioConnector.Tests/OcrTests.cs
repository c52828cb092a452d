using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service.OCR;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class OcrTests
    {
        /// <summary>
        /// Debian's tesseract-ocr-eng puts eng.traineddata here.
        /// </summary>
        internal const string TessData = "/usr/share/tesseract-ocr/5/tessdata";

        [Fact]
        public void WordsDrawnIntoAnImageAreReadBackAfterTheImageIsCleaned()
        {
            Settings.Default.TessDataFolder = TessData;
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                string file = Path.Combine(dir, "words.png");
                using (var image = new Bitmap(900, 160))
                using (var g = Graphics.FromImage(image))
                using (var font = new Font(FontFamily.GenericSansSerif, 32))
                {
                    g.Clear(Color.White);
                    g.DrawString("Invoice number 12345", font, Brushes.Black, 20, 40);
                    image.Save(file, ImageFormat.Png);
                }
                var options = new OCROutputOptions { Part = OCROutputPart.Text | OCROutputPart.Confidence, WorkDirectory = dir };

                OCROutput output = OCREngine.Load().Run(new ImageFileOCRSource(file), options, new LFCOCRParameters());

                Assert.Equal(new[] { "Invoice", "number", "12345" }, output.Text.Split(new char[0], StringSplitOptions.RemoveEmptyEntries));
                Assert.True(output.MeanConfidence > 0.5);
                // The default parameters clean the image with Leptonica first and OCR the cleaned copy.
                Assert.True(File.Exists(Path.Combine(dir, "words_enhanced.png")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
