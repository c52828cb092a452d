using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Service.OCR;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class OcrTests : TempFolderTests
    {
        /// <summary>
        /// The engine reads tessdata beside the program, where the build links Debian's. Under the runner the test
        /// domain has no program: the web-access server stand-in beside the tests, run without arguments (it only
        /// prints its usage), becomes the domain's entry assembly.
        /// </summary>
        static OcrTests()
        {
            if (Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebAccessServer.exe"));
        }

        [Fact]
        public void WordsDrawnIntoAnImageAreReadBackAfterTheImageIsCleaned()
        {
            string file = Path.Combine(Dir, "words.png");
            using (var image = new Bitmap(900, 160))
            using (var g = Graphics.FromImage(image))
            using (var font = new Font(FontFamily.GenericSansSerif, 32))
            {
                g.Clear(Color.White);
                g.DrawString("Invoice number 12345", font, Brushes.Black, 20, 40);
                image.Save(file, ImageFormat.Png);
            }
            var options = new OCROutputOptions { Part = OCROutputPart.Text | OCROutputPart.Confidence, WorkDirectory = Dir };

            OCROutput output = OCREngine.Load().Run(new ImageFileOCRSource(file), options, new LFCOCRParameters());

            Assert.Equal(new[] { "Invoice", "number", "12345" }, output.Text.Split(new char[0], StringSplitOptions.RemoveEmptyEntries));
            Assert.True(output.MeanConfidence > 0.5);
            // The default parameters clean the image with Leptonica first and OCR the cleaned copy.
            Assert.True(File.Exists(Path.Combine(Dir, "words_enhanced.png")));
        }

        [Fact]
        public void OcrRegionStepReadsItsScreenRegionOnlyWhenItsTokenIsNeeded()
        {
            var ocr = Test.Step(CALDADORBuiltInStep.OcrRegion).With("%(Invoice)", "RegionRect", "0,0,700,120");
            string output = Path.Combine(Dir, "tokens.xml");
            FlowContext unread, read;
            using (var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 900, 200), BackColor = Color.White })
            {
                form.Controls.Add(new Label { Text = "Invoice number 67890", Font = new Font(FontFamily.GenericSansSerif, 32), ForeColor = Color.Black, AutoSize = true, Location = new Point(20, 30) });
                ScreenshotTests.ShowOnScreen(form);

                unread = Test.Run(ocr);
                read = Test.Run(ocr, Test.Step(CALDADORBuiltInStep.Output, "FilePath", output));
            }

            Assert.True(unread.RunSuccess && read.RunSuccess);
            Assert.False(unread.TryGetToken("%(Invoice)", out _));
            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            string text = Assert.Single(Assert.Single(written.TokenValues, t => t.Name == "%(Invoice)").Value);
            Assert.Equal(new[] { "Invoice", "number", "67890" }, text.Split(new char[0], StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
