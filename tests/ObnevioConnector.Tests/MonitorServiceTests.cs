using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using Obnevio.Connector.KeyboardMonitor;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class MonitorServiceTests
    {
        static MonitorServiceTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")))
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "obnevio-test-registry"));
        }

        [Fact]
        public void WindowMatchesOnlyTheApplicationDefinitionsOfItsProcessClassTitleAndUrl()
        {
            var browser = new StartingWindowInfo(10) { ProcessName = "chrome", ClassName = "Chrome_WidgetWin_1", WindowTitle = "Invoice 42 - Chrome", URL = "https://erp.example/invoice?id=42" };
            var notepad = new StartingWindowInfo(20) { ProcessName = "notepad", ClassName = "Notepad", WindowTitle = "Total (2) - Notepad" };
            var byUrl = new CALDADORAppDef { ProcessName = "Chrome", URL = RegularExpressionUtil.RegURL("https://erp.example/start") };
            var otherHost = new CALDADORAppDef { ProcessName = "chrome", URL = RegularExpressionUtil.RegURL("https://crm.example/start") };
            var byTitle = new CALDADORAppDef { ProcessName = "chrome", WindowClass = "Chrome_WidgetWin_1", WindowTitle = "Invoice \\d+ - Chrome" };
            var otherClass = new CALDADORAppDef { ProcessName = "chrome", WindowClass = "IEFrame" };
            var plainTitle = new CALDADORAppDef { ProcessName = "notepad", WindowTitle = "Total (2) - Notepad" };
            var command = new CALDADORAppDef { ProcessName = "COMMAND" };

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
        }

        [Fact]
        public void PollingWatcherReportsAChangedProfileOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "profile.xml"), "<Profile />");
                int changes = 0;
                using (var watcher = new FileIntervalWatcher(dir, 100))
                {
                    watcher.ProfileChanged += (s, e) => Interlocked.Increment(ref changes);
                    File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a profile");
                    Thread.Sleep(500);
                    Assert.Equal(0, changes);

                    File.WriteAllText(Path.Combine(dir, "profile.xml"), "<Profile SchemaVersion=\"2.0\" />");
                    Thread.Sleep(700);
                }
                Assert.Equal(1, changes);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void HotkeyReadFromItsDescriptionFiresForItsOwnKeysOnly()
        {
            var description = new CALDADORHotkey { Key = Key.F8, Modifiers = ModifierKeys.Control | ModifierKeys.Shift };
            var read = new CALDADORHotkey { KeyString = description.KeyString, ModifiersString = description.ModifiersString };
            var flowIds = new List<string> { "flow-1", "flow-2" };
            // The public constructor takes a WPF KeyGesture, which Mono lacks; the service's
            // gesture is built from the same key and modifiers.
            var hotkey = (Hotkey)typeof(Hotkey).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0].Invoke(new object[] { read.Key, read.Modifiers, flowIds });
            object tag = null;
            int fired = 0;
            hotkey.HotkeyDown += (s, e) => { tag = e.Tag; fired++; };
            var listener = new GlobalHotkeysHookListener();
            listener.Add(hotkey);

            listener.OnKeyDown(Key.F8, ModifierKeys.Control);
            listener.OnKeyDown(Key.F9, ModifierKeys.Control | ModifierKeys.Shift);
            Assert.Equal(0, fired);

            listener.OnKeyDown(KeyboardUtil.FromDescription(KeyboardUtil.GetDescription(Key.F8)), ModifierKeys.Shift | ModifierKeys.Control);
            Assert.Equal(1, fired);
            Assert.Same(flowIds, tag);
        }
    }
}
