using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class OcrTests : TempFolderTests
    {
        /// <summary>
        /// The engine reads tessdata beside the program, where the build links Debian's. Under the runner the test
        /// domain has no program: LFC.exe beside the tests becomes its entry assembly. Its start, a WPF Application,
        /// does not load under Mono, so a bare System.Windows.Application stands in for this load; the start then
        /// stops at the first WPF field of App, before any of the program's code runs.
        /// </summary>
        static OcrTests()
        {
            if (Assembly.GetEntryAssembly() != null)
                return;
            ResolveEventHandler wpf = (sender, args) =>
            {
                if (!args.Name.StartsWith("PresentationFramework,"))
                    return null;
                var framework = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), System.Reflection.Emit.AssemblyBuilderAccess.Run);
                framework.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Application", TypeAttributes.Public).CreateType();
                return framework;
            };
            AppDomain.CurrentDomain.AssemblyResolve += wpf;
            try
            {
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LFC.exe"));
            }
            catch (TypeLoadException)
            {
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= wpf;
            }
        }

        /// <summary>
        /// The default parameters clean the region's image with Leptonica first and OCR the cleaned copy, written beside
        /// the screenshot into the OCR source's own temp folder (deleted when the source is collected).
        /// </summary>
        [Fact]
        public void OcrRegionStepReadsItsScreenRegionOnlyWhenItsTokenIsNeeded()
        {
            var ocr = Test.Step(CALDADORBuiltInStep.OcrRegion).With("%(Invoice)", "RegionRect", "0,0,700,120");
            string output = Path.Combine(Dir, "tokens.xml");
            FlowContext unread, read;
            bool cleaned = false;
            using (var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(0, 0, 900, 200), BackColor = Color.White })
            {
                form.Controls.Add(new Label { Text = "Invoice number 67890", Font = new Font(FontFamily.GenericSansSerif, 32), ForeColor = Color.Black, AutoSize = true, Location = new Point(20, 30) });
                ScreenshotTests.ShowOnScreen(form);

                unread = Test.Run(ocr);
                var before = new HashSet<string>(Directory.GetDirectories(Path.GetTempPath()));
                read = Test.Context(ocr, Test.Step(CALDADORBuiltInStep.Output, "FilePath", output));
                new Flow().Execute(read);
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    cleaned = cleaned || Directory.GetDirectories(Path.GetTempPath()).Any(d => !before.Contains(d) && File.Exists(Path.Combine(d, "screenshot_enhanced.png")));
                    return read.IsComplete;
                }, 30000));
            }

            Assert.True(unread.RunSuccess && read.RunSuccess);
            Assert.True(cleaned);
            Assert.False(unread.TryGetToken("%(Invoice)", out _));
            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            string text = Assert.Single(Assert.Single(written.TokenValues, t => t.Name == "%(Invoice)").Value);
            Assert.Equal(new[] { "Invoice", "number", "67890" }, text.Split(new char[0], StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
