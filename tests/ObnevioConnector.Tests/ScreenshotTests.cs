/*
 * Tests the joining of overlapping screenshots and the screenshot steps of a flow. Page draws a
 * test bitmap, and Screenshots cuts 200-row slices from it at the given tops, numbered in list
 * order. TakeScreenshot.Stitch joins these slices either by exact overlap or with the advanced
 * algorithm. ShowOnScreen puts a plain-coloured form on screen and waits for it, so that the flow
 * test's full-screen capture holds that colour at a known point.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class ScreenshotTests : TempFolderTests
    {
        /// <summary>
        /// Shows the form and waits until the screen shows its background and something drawn on each of its controls
        /// (X draws later than WinForms paints).
        /// </summary>
        internal static void ShowOnScreen(Form form)
        {
            form.Show();
            int back = form.BackColor.ToArgb();
            using (var shown = new Bitmap(form.Width, form.Height))
            using (var g = Graphics.FromImage(shown))
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    // Each round repaints and pumps messages before capturing; without this the
                    // loop could keep copying a screen that predates the form.
                    form.Refresh();
                    Application.DoEvents();
                    g.CopyFromScreen(form.Location, Point.Empty, form.Size);
                    // A control counts as drawn once any pixel in its bounds differs from the
                    // background. A form with no controls, like the one in the flow test, only
                    // needs pixel (2, 2) to match.
                    return shown.GetPixel(2, 2).ToArgb() == back && form.Controls.Cast<System.Windows.Forms.Control>().All(c =>
                        Enumerable.Range(c.Left, c.Width).Any(x => Enumerable.Range(c.Top, c.Height).Any(y => shown.GetPixel(x, y).ToArgb() != back)));
                }, 5000));
        }

        /// <summary>
        /// Rows that never repeat, so only the true overlap matches exactly.
        /// </summary>
        private static Bitmap Page(int width, int height)
        {
            var page = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    page.SetPixel(x, y, Color.FromArgb(255, (x * 7 + y * 13) % 256, (y * 31) % 256, (x * 3) % 256));
            return page;
        }

        private static List<ScrollingScreenshotInfo> Screenshots(Bitmap page, params int[] tops)
        {
            var screenshots = new List<ScrollingScreenshotInfo>();
            foreach (int top in tops)
                screenshots.Add(new ScrollingScreenshotInfo { VerticalIndex = screenshots.Count, Screenshot = page.Clone(new Rectangle(0, top, page.Width, 200), page.PixelFormat) });
            return screenshots;
        }

        [Fact]
        public void TwoScreenshotsAreJoinedWhereTheyOverlap()
        {
            using (var page = Page(120, 330))
            {
                // 200 rows each, the second scrolled by 130: they share 70 rows.
                using (Bitmap stitched = TakeScreenshot.Stitch(Test.Context(), Screenshots(page, 0, 130), false))
                {
                    // The expected height is 130 + 200 = 330, the second slice's top plus its
                    // height.
                    Assert.Equal(new Size(120, 330), stitched.Size);
                    // Every 17th column is sampled: columns 0, 17, ... 119.
                    for (int y = 0; y < 330; y++)
                        for (int x = 0; x < 120; x += 17)
                            Assert.Equal(page.GetPixel(x, y), stitched.GetPixel(x, y));
                }
            }
        }

        [Fact]
        public void OnlyTheAdvancedAlgorithmJoinsScreenshotsThatDifferInAPixelOfTheOverlap()
        {
            using (var page = Page(120, 330))
            {
                // Each call clones fresh slices, so the two stitches do not share bitmaps. Row 10
                // of the second slice is page row 140, inside the shared rows 130 to 199.
                var exact = Screenshots(page, 0, 130);
                exact[1].Screenshot.SetPixel(5, 10, Color.Black);
                var advanced = Screenshots(page, 0, 130);
                advanced[1].Screenshot.SetPixel(5, 10, Color.Black);
                var context = Test.Context();

                using (Bitmap appended = TakeScreenshot.Stitch(context, exact, false))
                using (Bitmap joined = TakeScreenshot.Stitch(context, advanced, true))
                {
                    // With the changed pixel, exact matching finds no overlap and stacks both
                    // slices (200 + 200). The advanced join still overlaps them to 330.
                    Assert.Equal(400, appended.Height);
                    Assert.Equal(330, joined.Height);
                }
            }
        }

        /// <summary>The screenshot steps of a flow against the repository stand-in.</summary>
        [Fact]
        public void ScreenshotFlowImportsTheScreenAsOneDocumentWithAPageForEachPageHeight()
        {
            Test.SeedStore(Dir, data =>
            {
                data.Users.Add(Test.WindowsUser(FeatureRights.CreateEntries | FeatureRights.RWAClientCompatibility));
                data.Templates.Add(Test.Template("Screenshot"));
            });
            // The steps as the screenshot wizard saves them: the import step retyped, its own type in TakeAction.
            var take = Test.Step(CALDADORBuiltInStep.TakeScreenshot, "CaptureMode", "FullScreen", "ImageHeightOfEachPage", "400", "SeparateIntoLFPages", "True");
            var import = Test.Connected(CALDADORBuiltInStep.ImportScreenshot, "LFFolderPath", "\\Shots", "LFDocumentName", "Screen", "LFTemplate", "Screenshot", "TakeAction", "ImportDoc");
            Color color = Color.FromArgb(255, 10, 200, 30);
            FlowContext context;
            // A borderless 200 by 200 form at the screen origin, so pixel (100, 100) of the first
            // page is its colour.
            using (var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 200, 200), BackColor = color })
            {
                ShowOnScreen(form);
                // The flow runs inside the using block because disposing the form takes it off
                // screen.
                context = Test.Run(take, import);
            }

            Assert.True(context.RunSuccess);
            StoreEntry document = RepositoryStore.Load().Find("\\Shots\\Screen");
            Assert.Equal("Screenshot", document.Template);
            Size screen = SystemInformation.VirtualScreen.Size;
            // Ceiling division: a screen 1080 rows high gives (1080 + 399) / 400 = 3 pages.
            Assert.Equal((screen.Height + 399) / 400, document.Pages.Count);
            using (var first = new Bitmap(new MemoryStream(document.Pages[0].Image)))
            {
                Assert.Equal(new Size(screen.Width, 400), first.Size);
                Assert.Equal(color.ToArgb(), first.GetPixel(100, 100).ToArgb());
            }
            Assert.Null(context.ImportSourceFiles);
        }
    }
}
