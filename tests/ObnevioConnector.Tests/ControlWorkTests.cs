/*
 * Starts a headless Chromium or Firefox on a local invoice page and checks the program's browser
 * code against it: a ReadControl step run through a flow context, the error a flow ends with when
 * no tab has the window's URL, and a debugger's Find at a point. Each fixture is shared by its
 * test class through IClassFixture, so the browser starts once per class, and Dispose kills it and
 * deletes its folder. PageFlows builds the step and a context whose control tree, window type and
 * URL are set by hand, then hands it to Test.Run. Values are read back through tokens or through
 * the script the wizard model builds from a CSS path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Obnevio.Connector.ChromeRemoteDebugging;
using Obnevio.Connector.FirefoxRemoteDebugging;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Obnevio.Connector.Wizard.Model;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// A local page with an invoice field and an amount field (without id) at (0, 100), opened in a browser that the
    /// fixture starts on loopback and stops.
    /// </summary>
    public abstract class BrowserFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder, which holds the page and the browser profile and is
        /// deleted with the fixture.
        /// </summary>
        protected readonly string Folder = Test.NewFolder();
        private Process _browser;

        protected BrowserFixture()
        {
            string page = Path.Combine(Folder, "invoice.html");
            // The amount field sits at top 100px and has a name but no id, so the point (10, 110)
            // that the Find tests use lies inside it, and only a CSS path can reach it.
            File.WriteAllText(page, "<html><head><title>Invoice</title></head><body><input id=\"invoice\" value=\"INV-4711\"><input name=\"amount\" value=\"12.50\" style=\"position:absolute;left:0;top:100px\"></body></html>");
            PageUrl = new Uri(page).AbsoluteUri;
        }

        public string PageUrl { get; private set; }

        protected void Start(string program, string arguments, Action<ProcessStartInfo> setup = null)
        {
            // Both output streams are redirected and drained below by empty handlers, so the
            // browser cannot block writing to a full pipe.
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            // Lets a subclass change the start info before the process starts; Firefox uses it to
            // add MOZ_HEADLESS.
            setup?.Invoke(info);
            _browser = Process.Start(info);
            _browser.ErrorDataReceived += (s, e) => { };
            _browser.OutputDataReceived += (s, e) => { };
            _browser.BeginErrorReadLine();
            _browser.BeginOutputReadLine();
        }

        protected void WaitFor(Func<bool> ready)
        {
            // Polls every 500 ms for at most 60 seconds; an exception from ready, such as a port
            // not yet listening, counts as not ready.
            for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end; Thread.Sleep(500))
            {
                try
                {
                    if (ready())
                        return;
                }
                catch (Exception)
                {
                }
            }
            // xunit disposes no fixture whose constructor throws.
            Dispose();
            throw new TimeoutException("the browser did not come up");
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException when the process has already exited;
                // catching it lets the folder still be deleted, and WaitForExit bounds the wait to
                // ten seconds.
                _browser.Kill();
                _browser.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                // A browser still holding files in its profile can make the delete fail with
                // IOException, which leaves the folder behind rather than failing the fixture.
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    public class ChromiumFixture : BrowserFixture
    {
        public ChromiumFixture()
        {
            // The chosen port goes into Settings.Default.ChromeRemoteServer, so the program's
            // Chrome code and the readiness check below both reach this browser.
            int port = Test.FreePort();
            Settings.Default.ChromeRemoteServer = "http://127.0.0.1:" + port;
            Start("chromium", "--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update "
                + $"--disable-sync --remote-allow-origins=localhost --user-data-dir={Path.Combine(Folder, "profile")} --remote-debugging-port={port} {PageUrl}");
            // Ready once the /json tab list of the debugging endpoint names the page's URL.
            WaitFor(() => new WebClient().DownloadString(Settings.Default.ChromeRemoteServer + "/json").Contains(PageUrl));
        }
    }

    public class FirefoxFixture : BrowserFixture
    {
        /// <summary>
        /// The program reaches Firefox's debugger server on its fixed port 6000 (no setting names another).
        /// </summary>
        public FirefoxFixture()
        {
            string profile = Path.Combine(Folder, "profile");
            Directory.CreateDirectory(profile);
            // These preferences turn on the remote debugger and switch off its connection prompt,
            // so the program connects without anyone answering.
            File.WriteAllText(Path.Combine(profile, "user.js"), "user_pref(\"devtools.debugger.remote-enabled\", true);\n"
                + "user_pref(\"devtools.chrome.enabled\", true);\nuser_pref(\"devtools.debugger.prompt-connection\", false);\n");
            Start("firefox-esr", $"--headless --no-remote --profile {profile} --start-debugger-server 6000 {PageUrl}",
                info => info.EnvironmentVariables["MOZ_HEADLESS"] = "1");
            // Ready once exactly one debugger matches the page URL; the Firefox client is disposed
            // after each poll.
            WaitFor(() =>
            {
                using (Firefox firefox = new Firefox())
                    return firefox.GetDebuggers(PageUrl).Count == 1;
            });
        }
    }

    /// <summary>
    /// Flows of control steps as the wizard writes them, run on a browser window as MonitorService.CreateFlow starts
    /// them. The analysis of the window (ControlTreeToXml: its type, the address bar's URL and the control tree) runs
    /// on UI Automation only, so the context holds what it leaves: a ReadControl step then reuses the tree.
    /// </summary>
    internal static class PageFlows
    {
        /// <summary>
        /// Arguments come in pairs of token and script, each pair adding one setting whose
        /// condition is /Root[1]/Document[1], the only node of the tree that Run sets; so the count
        /// is even.
        /// </summary>
        public static CALDADORStepDef Read(params string[] tokenAndScript)
        {
            CALDADORStepDef step = Test.Step(CALDADORBuiltInStep.ReadControl);
            for (int i = 0; i < tokenAndScript.Length; i += 2)
                step.With(tokenAndScript[i], "Condition", "/Root[1]/Document[1]", "Javascript", tokenAndScript[i + 1]);
            return step;
        }

        public static FlowContext Run(LFCWindowType type, string url, params CALDADORStepDef[] steps)
        {
            // ContextWindow, the owner of the error box, stays zero: Mono's MessageBox fails on a foreign owner.
            const int hwnd = 0x10010;
            var flow = new CALDADORFlowDef { Id = "flow-7", PreferWeb = true, Steps = new List<CALDADORStepDef>(steps) };
            var context = new FlowContext(flow, null) { SourceWindow = hwnd, WorkingWindow = hwnd, PreferWeb = flow.PreferWeb };
            var tree = new XmlDocument();
            // The tree holds only a Root with one Document, which is the node each Read setting's
            // Condition names.
            tree.LoadXml("<Root><Document /></Root>");
            context.SetControlTree(tree);
            context.WorkingWindowType = type;
            context.BrowserUrl = url;
            // Test.Run runs the steps and returns the same context for the assertions.
            return Test.Run(context);
        }

        public static string[] Token(FlowContext context, string name)
        {
            // Checks the run's success first, so a failing step shows up here and not as a missing
            // token.
            Assert.True(context.RunSuccess);
            Assert.True(context.TryGetToken(name, out LFCTokenValue token));
            return token.Value.ToArray();
        }

        /// <summary>The script the wizard builds to read a value by the CSS path that the window finder gave.</summary>
        public static string ReadValue(string cssPath) => new TokenBuilderModel(null) { CSSSelector = cssPath }.GetJSForRead(LFCControlProperty.Value);
    }

    public class ChromePageTests : IClassFixture<ChromiumFixture>
    {
        private readonly ChromiumFixture _chromium;

        public ChromePageTests(ChromiumFixture chromium)
        {
            _chromium = chromium;
        }

        [Fact]
        public void ReadControlStepPutsTheFieldIntoAToken()
        {
            // The address bar, where the analysis reads the window's URL, leaves the scheme out.
            FlowContext context = PageFlows.Run(LFCWindowType.Chrome, _chromium.PageUrl.Substring("file://".Length),
                PageFlows.Read("%(Invoice)", "document.getElementById('invoice').value"));

            // The token holds exactly one value, the invoice field's.
            Assert.Equal(new[] { "INV-4711" }, PageFlows.Token(context, "%(Invoice)"));
        }

        [Fact]
        public void PageWithoutTabEndsTheFlowWithTheProgramsError()
        {
            FlowContext context;
            // The run happens inside the answerer's using block; its Texts are read afterward for
            // the program's error code.
            var answerer = new DialogAnswerer();
            using (answerer)
                context = PageFlows.Run(LFCWindowType.Chrome, _chromium.PageUrl.Replace("invoice.html", "other.html"), PageFlows.Read("%(Invoice)", "1"));

            Assert.False(context.RunSuccess);
            Assert.Contains("CALDADOR Error Code: " + CALDADORServiceErrorCode.NoChromeTabWithURL, answerer.Texts);
        }

        [Fact]
        public void FindGivesTheFieldAtAPointWithAPathThatReadsIt()
        {
            // Called before the debugger is used, as in the Firefox test.
            GlobalResource.InitializeJavaScript();
            ChromeDebugger debugger = Assert.Single(new Chrome(Settings.Default.ChromeRemoteServer).GetDebuggers(_chromium.PageUrl));
            using (debugger)
            {
                debugger.Initialize();
                // (10, 110) lies inside the amount field, placed at top 100px by the page's style.
                ChromeHTMLBlock field = debugger.Find(10, 110);

                Assert.Equal(new[] { "input", "amount", "12.50" }, new[] { field.TagName, field.Name, field.Value });
                // The CSS path that Find gave, turned into the wizard's read script, evaluates
                // back to the field's value.
                Assert.Equal("12.50", debugger.EvaluateResult(PageFlows.ReadValue(field.CssPath)));
                // A point off the page hits no element, so Find returns null.
                Assert.Null(debugger.Find(-5, -5));
            }
        }
    }

    public class FirefoxPageTests : IClassFixture<FirefoxFixture>
    {
        private readonly FirefoxFixture _firefox;

        public FirefoxPageTests(FirefoxFixture firefox)
        {
            _firefox = firefox;
        }

        [Fact]
        public void ReadControlStepReadsThePageThroughFirefox()
        {
            // The second script returns 30,000 characters, so the test checks that a long result
            // comes back whole through the Firefox connection.
            FlowContext context = PageFlows.Run(LFCWindowType.Mozilla, _firefox.PageUrl,
                PageFlows.Read("%(Invoice)", "document.getElementById('invoice').value", "%(Notes)", "'0123456789'.repeat(3000)"));

            Assert.Equal(new[] { "INV-4711" }, PageFlows.Token(context, "%(Invoice)"));
            Assert.Equal(string.Concat(Enumerable.Repeat("0123456789", 3000)), PageFlows.Token(context, "%(Notes)").Single());
        }

        [Fact]
        public void FindGivesTheFieldAtAPointWithAPathThatReadsIt()
        {
            GlobalResource.InitializeJavaScript();
            // The client comes back through out; both are disposed, the debugger first because its
            // using is the inner one.
            FirefoxDebugger debugger = ControlWork.OpenFirefoxTab(_firefox.PageUrl, out Firefox firefox);
            using (firefox)
            using (debugger)
            {
                HTMLBlock field = debugger.Find(10, 110);

                Assert.Equal(new[] { "input", "amount", "12.50" }, new[] { field.TagName, field.Name, field.Value });
                Assert.Equal("12.50", debugger.EvaluateResult(PageFlows.ReadValue(field.CssPath)));
                Assert.Null(debugger.Find(-5, -5));
            }
        }
    }
}
