using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace Obnevio.Connector.ChromeRemoteDebugging
{
    /// <summary>
    /// The remote-debugging server of a Chromium browser, e.g. "http://127.0.0.1:9222".
    /// </summary>
    internal class Chrome
    {
        private string _remoteServer;

        public Chrome(string remoteServer)
        {
            _remoteServer = remoteServer;
        }

        /// <summary>
        /// One debugger per page whose URL matches, ignoring case, escapes, scheme and a trailing slash. Other targets
        /// (workers, browser parts) are left out. Fails when the server can't be reached.
        /// </summary>
        public List<ChromeDebugger> GetDebuggers(string url)
        {
            ChromeTabInfo[] tabs;
            using (WebClient client = new WebClient())
            using (Stream stream = new MemoryStream(client.DownloadData(_remoteServer.TrimEnd('/') + "/json")))
            {
                tabs = (ChromeTabInfo[])new DataContractJsonSerializer(typeof(ChromeTabInfo[])).ReadObject(stream);
            }
            return tabs.Where(t => t.type == "page" && DoesUrlMatch(t.url, url))
                .Select(t => new ChromeDebugger(t.id, t.webSocketDebuggerUrl)).ToList();
        }

        /// <summary>
        /// The address bar of the browser, where the URL of a window is read, leaves out the scheme and "www.", so
        /// they don't count.
        /// </summary>
        private static bool DoesUrlMatch(string url1, string url2)
        {
            return string.Compare(Canonic(url1), Canonic(url2), true) == 0;
        }

        private static string Canonic(string url)
        {
            return Regex.Replace(Uri.UnescapeDataString(url), @"^([a-z][a-z0-9+.-]*://)?(www\.)?", string.Empty, RegexOptions.IgnoreCase).TrimEnd('/');
        }
    }
}
