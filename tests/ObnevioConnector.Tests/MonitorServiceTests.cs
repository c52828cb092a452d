/*
 * Checks parts of the monitor service one at a time: how a starting window is matched against
 * application definitions, how the polling profile watcher reports changes, how the hook listener
 * dispatches a hotkey, and how flows that TaskFlowPool runs in the background report to their
 * listener. The background tests seed a repository store in the temp folder Dir through SeedStore
 * and add a one-step flow marked AutomaticallyBackgroundRun. They create its task operator from a
 * fresh pool, attach a Listener and block in WaitFor until the wanted notification arrives. Each
 * pool is cleared in a finally block, also when an assertion fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using Obnevio.Connector.Configuration;
using Obnevio.Connector.KeyboardMonitor;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Service.Tasks;
using Obnevio.Connector.Utils;
using Obnevio.RepositoryAccess;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class MonitorServiceTests : TempFolderTests
    {
        [Fact]
        public void WindowMatchesOnlyTheApplicationDefinitionsOfItsProcessClassTitleAndUrl()
        {
            // Three windows with distinct handles: a browser page with a URL, a plain editor
            // window whose title holds parentheses, and a client document frame. Each definition
            // below differs from one of them in a single attribute, so each assertion isolates one
            // matching rule.
            var browser = new StartingWindowInfo(10) { ProcessName = "chrome", ClassName = "Chrome_WidgetWin_1", WindowTitle = "Invoice 42 - Chrome", URL = "https://erp.example/invoice?id=42" };
            var notepad = new StartingWindowInfo(20) { ProcessName = "notepad", ClassName = "Notepad", WindowTitle = "Total (2) - Notepad" };
            var document = new StartingWindowInfo(30) { ProcessName = "LF", ClassName = "LFDocFrame", WindowTitle = "Offer 7" };
            // ProcessName differs in case from the browser window's, and RegURL builds the URL
            // pattern from another page of the same host; the test expects both to match, while
            // otherHost, the same pattern on another host, does not.
            var byUrl = new CALDADORAppDef { ProcessName = "Chrome", URL = RegularExpressionUtil.RegURL("https://erp.example/start") };
            var otherHost = new CALDADORAppDef { ProcessName = "chrome", URL = RegularExpressionUtil.RegURL("https://crm.example/start") };
            // WindowTitle is read as a regular expression: the digit class matches the number in
            // the window's title, and the class must match as well, as otherClass shows.
            var byTitle = new CALDADORAppDef { ProcessName = "chrome", WindowClass = "Chrome_WidgetWin_1", WindowTitle = "Invoice \\d+ - Chrome" };
            var otherClass = new CALDADORAppDef { ProcessName = "chrome", WindowClass = "IEFrame" };
            // This literal title holds parentheses, which as a pattern would form a group; the
            // test still expects it to match the identical window title, and to fail on the
            // browser window only because of the process.
            var plainTitle = new CALDADORAppDef { ProcessName = "notepad", WindowTitle = "Total (2) - Notepad" };
            var command = new CALDADORAppDef { ProcessName = "COMMAND" };
            // The wizard's client application: a window of either class.
            var client = new CALDADORAppDef { ProcessName = "LF", WindowClass = "LFDesktop|LFDocFrame" };

            var browserCriteria = new StartingWindowCriteria(browser);
            var notepadCriteria = new StartingWindowCriteria(notepad);

            Assert.True(browserCriteria.Match(byUrl));
            Assert.False(browserCriteria.Match(otherHost));
            Assert.True(browserCriteria.Match(byTitle));
            Assert.False(browserCriteria.Match(otherClass));
            Assert.False(browserCriteria.Match(plainTitle));
            Assert.False(browserCriteria.Match(command));
            Assert.True(notepadCriteria.Match(plainTitle));
            Assert.False(notepadCriteria.Match(byUrl));
            // The client's WindowClass lists two classes joined by a pipe, and the document
            // frame's class is the second of them.
            Assert.True(new StartingWindowCriteria(document).Match(client));
        }

        [Fact]
        public void PollingWatcherReportsAChangedProfileOnce()
        {
            // The profile exists before the watcher starts, so the watcher's first state already
            // includes it and only the later rewrite counts as a change.
            File.WriteAllText(Path.Combine(Dir, "profile.xml"), "<Profile />");
            int changes = 0;
            // The 100 is the polling interval in milliseconds against which the sleeps below are
            // counted as polls.
            using (var watcher = new FileIntervalWatcher(Dir, 100))
            {
                // The handler may run off the test thread, so the count is changed with
                // Interlocked and read only after sleeps or inside SpinUntil.
                watcher.ProfileChanged += (s, e) => Interlocked.Increment(ref changes);
                // Five polls see no change: a file that is no profile does not count.
                File.WriteAllText(Path.Combine(Dir, "notes.txt"), "not a profile");
                Thread.Sleep(500);
                Assert.Equal(0, changes);

                File.WriteAllText(Path.Combine(Dir, "profile.xml"), "<Profile SchemaVersion=\"2.0\" />");
                // Waits up to ten seconds for the first report of the rewritten profile.
                Assert.True(SpinWait.SpinUntil(() => changes > 0, 10000));
                // A poll may fall between the truncation and the write; once the write has ended, five more polls
                // report the file no second time.
                Thread.Sleep(200);
                // The snapshot is taken once the write has settled; the next half second must add
                // nothing to it.
                int reported = changes;
                Thread.Sleep(500);
                Assert.Equal(reported, changes);
            }
        }

        [Fact]
        public void HotkeyReadFromItsDescriptionFiresForItsOwnKeysOnly()
        {
            // The hotkey is rebuilt only from the string forms of the description's key and
            // modifiers, so the test also covers that those strings parse back to F8 with Control
            // and Shift.
            var description = new CALDADORHotkey { Key = Key.F8, Modifiers = ModifierKeys.Control | ModifierKeys.Shift };
            var read = new CALDADORHotkey { KeyString = description.KeyString, ModifiersString = description.ModifiersString };
            var flowIds = new List<string> { "flow-1", "flow-2" };
            // The public constructor takes a WPF KeyGesture, which Mono lacks; the service's
            // gesture is built from the same key and modifiers.
            var hotkey = (Hotkey)typeof(Hotkey).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke(new object[] { read.Key, read.Modifiers, flowIds });
            object tag = null;
            int fired = 0;
            // The event's Tag is expected to be the very list of flow ids handed to the
            // constructor, which Assert.Same checks after the match.
            hotkey.HotkeyDown += (s, e) => { tag = e.Tag; fired++; };
            var listener = new GlobalHotkeysHookListener();
            listener.Add(hotkey);

            // Neither call fires: the first lacks Shift, and the second has the right modifiers
            // but F9.
            listener.OnKeyDown(Key.F8, ModifierKeys.Control);
            listener.OnKeyDown(Key.F9, ModifierKeys.Control | ModifierKeys.Shift);
            Assert.Equal(0, fired);

            // The key goes through KeyboardUtil's description and back, and the modifiers are
            // written in the other order; ModifierKeys is a flags enum, so Shift | Control is the
            // same value as Control | Shift.
            listener.OnKeyDown(KeyboardUtil.FromDescription(KeyboardUtil.GetDescription(Key.F8)), ModifierKeys.Shift | ModifierKeys.Control);
            Assert.Equal(1, fired);
            Assert.Same(flowIds, tag);
        }

        /// <summary>
        /// The pool's flows ask on the program's window thread, which Mono's dispatcher can't reach
        /// from a flow: the cloud sign-in is given in a flow of its own, and the background search
        /// signs in with the session that AuthenticationUtil keeps from it.
        /// </summary>
        [Fact]
        public void BackgroundSearchAsksForCredentialsThenNotifiesItsListenerWithTheHits()
        {
            string user = "cloud-" + Guid.NewGuid().ToString("N");
            // The seeded user has a password and a cloud ticket, and SeedStore adds the three
            // documents the search runs over.
            SeedStore(user, "pw", Guid.NewGuid().ToString("N"));
            var flow = new CALDADORFlowDef { Id = "flow-1", Name = "Find invoices", AutomaticallyBackgroundRun = true };
            flow.Steps.Add(Test.Step(CALDADORBuiltInStep.OpenLFClient, "IsCloud", "True", BuiltInConstant.LFQuery, "{LF:Name=\"Invoice*\"}"));
            var listener = new Listener();
            var pool = new TaskFlowPool(new StatusTracker(), null, null);
            try
            {
                // The third argument is the task's key in the pool; each background test uses its
                // own flow id in it.
                ITaskOperator task = pool.CreateTaskOperator(flow, 0, "flow-1|0");
                task.AddOrUpdateTaskNotificationListener(listener);
                // With no cloud session yet, the background flow first reports that it needs
                // credentials.
                listener.WaitFor(n => n is CredentialRequiredNotification);

                // While the dialog answerer supplies the user and password, a cloud step run
                // directly in this test signs in, and that run is expected to succeed.
                using (new DialogAnswerer(user, "pw"))
                    Assert.True(Test.Run(Test.Step(CALDADORBuiltInStep.ReadLFSearch, "IsCloud", "True", BuiltInConstant.LFQuery, "{LF:Name=\"Order*\"}")).RunSuccess);
                // Last is the credential notification that WaitFor has just returned; running its
                // associated command resumes the background flow, which now finds the kept
                // session.
                task.ExecuteCommand(listener.Last.GetAssociatedCommand());
                var result = (SearchResultNotification)listener.WaitFor(n => n is SearchResultNotification);
                // Two hits: of the three seeded documents only the two invoices match Invoice*.
                Assert.Equal(2, result.SearchResultCount);
                Assert.IsType<OpenClientSearchCommand>(result.GetAssociatedCommand());
            }
            finally
            {
                pool.Clear();
            }
        }

        [Fact]
        public void BackgroundWebAccessSearchWithTheSiteAddressReachesTheService()
        {
            using (var wa = new WebAccessServerFixture())
            {
                // Both documents are added under entry 1 of the store that the fixture's server
                // reads.
                foreach (var name in new[] { "Invoice 1", "Invoice 2" })
                    RepositoryStore.Update(d => d.Add(new StoreEntry { Parent = 1, Name = name, Type = EntryType.Document }));
                // The site root is the fixture's service address cut before its /app_services/
                // segment; the step gets this root as both Url and WAUrl rather than the service
                // address.
                string site = wa.Url.Substring(0, wa.Url.IndexOf("/app_services/"));
                var flow = new CALDADORFlowDef { Id = "flow-3", Name = "Find invoices", AutomaticallyBackgroundRun = true };
                flow.Steps.Add(Test.Step(CALDADORBuiltInStep.OpenWAUrl, "Url", site, "WAUrl", site, "LFRepository", "Repo", "WindowsAuth", "True", BuiltInConstant.LFQuery, "{LF:Name=\"Invoice*\"}"));
                var listener = new Listener();
                var pool = new TaskFlowPool(new StatusTracker(), null, null);
                try
                {
                    pool.CreateTaskOperator(flow, 0, "flow-3|0").AddOrUpdateTaskNotificationListener(listener);

                    var result = (SearchResultFromWANotification)listener.WaitFor(n => n is SearchResultFromWANotification);
                    Assert.Equal(2, result.SearchResultCount);
                    // The window address is expected to point at the site's search page for
                    // repository Repo.
                    Assert.StartsWith(site + "/search.aspx?repo=Repo", result.ExtendWindowUrl);
                }
                finally
                {
                    pool.Clear();
                }
            }
        }

        [Fact]
        public void BackgroundFlowRunByThePoolSearchesTheRepositoryAndNotifiesItsListener()
        {
            // Seeds the current Windows account with no password or ticket, so the flow signs in
            // with that account.
            SeedStore(Environment.UserName, null);
            var flow = new CALDADORFlowDef { Id = "flow-2", Name = "Find invoices", AutomaticallyBackgroundRun = true };
            flow.Steps.Add(Test.Connected(CALDADORBuiltInStep.OpenLFClient, BuiltInConstant.LFQuery, "{LF:Name=\"Invoice*\"}"));
            var listener = new Listener();
            var pool = new TaskFlowPool(new StatusTracker(), null, null);
            try
            {
                var task = pool.CreateTaskOperator(flow, 0, "flow-2|0");
                // Asking the pool again with the same key returns the same operator rather than a
                // second task.
                Assert.Same(task, pool.CreateTaskOperator(flow, 0, "flow-2|0"));
                task.AddOrUpdateTaskNotificationListener(listener);

                var result = (SearchResultNotification)listener.WaitFor(n => n is SearchResultNotification);
                Assert.Equal(2, result.SearchResultCount);
                Assert.IsType<OpenClientSearchCommand>(result.GetAssociatedCommand());
            }
            finally
            {
                pool.Clear();
            }
        }

        /// <summary>
        /// Adds one user with search and document-information rights, and three documents under
        /// entry 1 with a volume, a creation time and a fresh Uuid; the searches in this class
        /// match the two invoices and not the order.
        /// </summary>
        private void SeedStore(string user, string password, string ticket = null)
        {
            Test.SeedStore(Dir, data =>
            {
                data.Users.Add(new StoreUser { Name = user, Password = password, Ticket = ticket, Rights = FeatureRights.LfAdvancedSearchFull | FeatureRights.VIEW_DOCUMENT_INFORMATION });
                foreach (var name in new[] { "Invoice 1", "Invoice 2", "Order 3" })
                    data.Add(new StoreEntry { Parent = 1, Name = name, Type = EntryType.Document, Volume = "DEFAULT", Created = DateTime.Now, Uuid = Guid.NewGuid() });
            });
        }

        /// <summary>
        /// Status changes are ignored, because the tests observe flows only through notifications.
        /// </summary>
        private class StatusTracker : ITaskWorkStatusTracker
        {
            public void OnTaskStatusChanged(TaskFlowContext context, TaskWorkStatus status)
            {
            }
        }

        private class Listener : ITaskNotificationListener
        {
            /// <summary>
            /// Notifications arrive from the flows' threads and reach the waiting test through this
            /// blocking queue.
            /// </summary>
            private readonly BlockingCollection<ITaskNotification> _messages = new BlockingCollection<ITaskNotification>();
            public ITaskNotification Last { get; private set; }

            public void HandleMessage(ITaskNotification message)
            {
                _messages.Add(message);
            }

            /// <summary>
            /// Takes notifications in arrival order and drops each one that is not wanted. The
            /// ten-second limit applies to each wait for the next message, not to the whole call,
            /// so a flow that keeps sending unwanted messages can hold the test longer.
            /// </summary>
            public ITaskNotification WaitFor(Func<ITaskNotification, bool> wanted)
            {
                ITaskNotification message;
                while (_messages.TryTake(out message, 10000))
                {
                    // Every message taken is recorded, wanted or not, so after a successful wait
                    // Last is the returned message.
                    Last = message;
                    // An error from the flow ends the test at once with the notification's text
                    // instead of a timeout.
                    if (message is ErrorOccuredNotification)
                        throw new Exception(message.GetDisplayText("{0}"));
                    if (wanted(message))
                        return message;
                }
                throw new TimeoutException();
            }
        }
    }
}
