using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Service.OCR;
using Xunit;

namespace ObnevioConnector.Tests
{
    // Tests that put a window on the screen and read it back run one at a time.
    [Collection("Screen")]
    public class OcrTests
    {
        static OcrTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "h8-registry"));
        }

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

        [Fact]
        public void OcrRegionStepReadsItsScreenRegionOnlyWhenItsTokenIsNeeded()
        {
            Settings.Default.TessDataFolder = TessData;
            var element = new CALDADORElementDef { Name = "%(Invoice)" };
            element.Attributes.Add(new CALDADORAttributeDef { Name = "RegionRect", Value = "0,0,700,120" });
            var work = new OCRRegion(element);
            var context = new FlowContext(new CALDADORFlowDef(), null);
            var id = new DeferredExecutionIdentifier(DeferredExecutionIdentifier.Category_ReadToken, "%(Invoice)");
            using (var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 900, 200), BackColor = Color.White })
            {
                form.Controls.Add(new Label { Text = "Invoice number 67890", Font = new Font(FontFamily.GenericSansSerif, 32), ForeColor = Color.Black, AutoSize = true, Location = new Point(20, 30) });
                ScreenshotTests.ShowOnScreen(form);

                Assert.True(work.Execute(context));
                Assert.False(context.TryGetToken("%(Invoice)", out _));
                Assert.True(context.ExecuteWork(id));
            }

            Assert.True(context.TryGetToken("%(Invoice)", out LFCTokenValue token));
            Assert.Equal(new[] { "Invoice", "number", "67890" }, Assert.Single(token.Value).Split(new char[0], StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
