using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Threading;
using Obnevio.Connector.FirefoxRemoteDebugging;
using Obnevio.Connector.Models;
using Obnevio.Connector.Properties;
using Obnevio.Connector.Service;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// A local page with an invoice field, opened in a browser that the fixture starts on loopback and stops.
    /// </summary>
    public abstract class BrowserFixture : IDisposable
    {
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "lfc-browser-" + Guid.NewGuid().ToString("N"));
        private Process _browser;

        protected BrowserFixture()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Directory.CreateDirectory(Folder);
            string page = Path.Combine(Folder, "invoice.html");
            File.WriteAllText(page, "<html><head><title>Invoice</title></head><body><input id=\"invoice\" value=\"INV-4711\"><input id=\"customer\"></body></html>");
            PageUrl = new Uri(page).AbsoluteUri;
        }

        public string PageUrl { get; private set; }

        protected void Start(string program, string arguments, Action<ProcessStartInfo> setup = null)
        {
            ProcessStartInfo info = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            setup?.Invoke(info);
            _browser = Process.Start(info);
            _browser.ErrorDataReceived += (s, e) => { };
            _browser.OutputDataReceived += (s, e) => { };
            _browser.BeginErrorReadLine();
            _browser.BeginOutputReadLine();
        }

        protected static void WaitFor(Func<bool> ready)
        {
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
            throw new TimeoutException("the browser did not come up");
        }

        public void Dispose()
        {
            try
            {
                _browser.Kill();
                _browser.WaitForExit(10000);
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// The context of a flow started on the browser window, as the monitor service sets it up, with the page
        /// that the window shows.
        /// </summary>
        public FlowContext CreateContext(string url)
        {
            const int hwnd = 0x10010;
            return new FlowContext(new CALDADORFlowDef { Id = "flow-1", PreferWeb = true }, Dispatcher.CurrentDispatcher)
            {
                SourceWindow = hwnd,
                WorkingWindow = hwnd,
                ContextWindow = new IntPtr(hwnd),
                PreferWeb = true,
                BrowserUrl = url
            };
        }
    }

    public class ChromiumFixture : BrowserFixture
    {
        public ChromiumFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Settings.Default.ChromeRemoteServer = "http://127.0.0.1:" + port;
            Start("chromium", "--headless --no-sandbox --disable-gpu --no-first-run --disable-background-networking --disable-component-update "
                + $"--disable-sync --remote-allow-origins=localhost --user-data-dir={Path.Combine(Folder, "profile")} --remote-debugging-port={port} {PageUrl}");
            WaitFor(() => new WebClient().DownloadString(Settings.Default.ChromeRemoteServer + "/json").Contains(PageUrl));
        }
    }

    public class FirefoxFixture : BrowserFixture
    {
        /// <summary>
        /// The program reaches Firefox's debugger server on its default port 6000.
        /// </summary>
        public FirefoxFixture()
        {
            string profile = Path.Combine(Folder, "profile");
            Directory.CreateDirectory(profile);
            File.WriteAllText(Path.Combine(profile, "user.js"), "user_pref(\"devtools.debugger.remote-enabled\", true);\n"
                + "user_pref(\"devtools.chrome.enabled\", true);\nuser_pref(\"devtools.debugger.prompt-connection\", false);\n");
            Start("firefox-esr", $"--headless --no-remote --profile {profile} --start-debugger-server 6000 {PageUrl}",
                info => info.EnvironmentVariables["MOZ_HEADLESS"] = "1");
            WaitFor(() =>
            {
                using (Firefox firefox = new Firefox())
                    return firefox.GetDebuggers(PageUrl).Count == 1;
            });
        }
    }

    /// <summary>
    /// The control works' way into a page of the working window.
    /// </summary>
    internal class PageScriptWork : ControlWork
    {
        public override string WorkName => null;

        public override bool Execute(FlowContext context) => true;

        public string InChrome(FlowContext context, string script) => EvaluateChromeScript(context, script);

        public string InFirefox(FlowContext context, string script) => EvaluateFirefoxScript(context, script);
    }

    public class ChromePageTests : IClassFixture<ChromiumFixture>
    {
        private readonly ChromiumFixture _chromium;

        public ChromePageTests(ChromiumFixture chromium)
        {
            _chromium = chromium;
        }

        [Fact]
        public void ReadsTheValueOfAFieldOfThePage()
        {
            using (FlowContext context = _chromium.CreateContext(_chromium.PageUrl))
            {
                Assert.Equal("INV-4711", new PageScriptWork().InChrome(context, "document.getElementById('invoice').value"));
            }
        }

        [Fact]
        public void ValueWrittenIntoAFieldIsReadBack()
        {
            using (FlowContext context = _chromium.CreateContext(_chromium.PageUrl))
            {
                PageScriptWork work = new PageScriptWork();
                // The script as a WriteControl step runs it: the mapping's function called with the quoted value.
                work.InChrome(context, "((function(v){document.getElementById('customer').value=v;})('O\\'Neil & Co'));");
                Assert.Equal("O'Neil & Co", work.InChrome(context, "document.getElementById('customer').value"));
            }
        }

        [Fact]
        public void PageIsFoundByItsAddressWithoutScheme()
        {
            // The address bar, where the program reads the window's URL, leaves the scheme out.
            using (FlowContext context = _chromium.CreateContext(_chromium.PageUrl.Substring("file://".Length)))
            {
                Assert.Equal("Invoice", new PageScriptWork().InChrome(context, "document.title"));
            }
        }

        [Fact]
        public void PageWithoutTabGivesNoChromeTabError()
        {
            using (FlowContext context = _chromium.CreateContext(_chromium.PageUrl.Replace("invoice.html", "other.html")))
            {
                var error = Assert.Throws<CALDADORServiceException>(() => new PageScriptWork().InChrome(context, "1"));
                Assert.Equal(CALDADORServiceErrorCode.NoChromeTabWithURL, error.ErrorCode);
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
        public void ReadsTheValueOfAFieldOfThePage()
        {
            using (FlowContext context = _firefox.CreateContext(_firefox.PageUrl))
            {
                Assert.Equal("INV-4711", new PageScriptWork().InFirefox(context, "document.getElementById('invoice').value"));
            }
        }

        [Fact]
        public void LongValueComesBackWhole()
        {
            using (FlowContext context = _firefox.CreateContext(_firefox.PageUrl))
            {
                string value = new PageScriptWork().InFirefox(context, "'0123456789'.repeat(3000)");
                Assert.Equal(30000, value.Length);
                Assert.Equal(string.Concat(Enumerable.Repeat("0123456789", 3000)), value);
            }
        }
    }
}
