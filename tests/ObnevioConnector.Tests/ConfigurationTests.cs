using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// What the configuration windows change: a flow turned off or given a hotkey of the user's own, as the
    /// profile loading of MonitorService.ReloadProfile reads it back, and a pending flow ended.
    /// </summary>
    public class ConfigurationTests : TempFolderTests, IDisposable
    {
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        /// <summary>The user's folders (personal profiles, switches, hotkeys, custom folder list) lie in the test's folder.</summary>
        public ConfigurationTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Dir, "config"));
        }

        void IDisposable.Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Dispose();
        }

        /// <summary>A shared profile (of a custom folder) and a personal one, both with the hotkey Ctrl+F1.</summary>
        private void WriteProfiles()
        {
            string custom = Directory.CreateDirectory(Path.Combine(Dir, "custom")).FullName;
            string personal = Directory.CreateDirectory(Path.Combine(IOUtil.GetPersonalAppDataFolder(), "Profiles")).FullName;
            WriteProfile(Path.Combine(custom, "Shared.xml"), "shared-1");
            WriteProfile(Path.Combine(personal, "Mine.xml"), "mine-1");
            ProfileUtil.SaveCustomProfilePaths(new List<CustomProfileLocation> { new CustomProfileLocation { Path = custom } });
        }

        private static void WriteProfile(string path, string flowId)
        {
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "notepad", Flows = { new CALDADORFlowDef { Id = flowId, Name = flowId, Hotkey = new CALDADORHotkey { Key = Key.F1, Modifiers = ModifierKeys.Control } } } });
            CALDADORSerializer.Serialize(profile, path);
        }

        /// <summary>The profiles by their flow id, loaded as ReloadProfile loads them.</summary>
        private static Dictionary<string, CALDADORProfile> Load()
        {
            var options = MonitorServiceOptions.FromCommandLine(new string[0]);
            options.LoadProfile();
            return options.Profiles.Where(p => p.ApplicationDefs.Count > 0).ToDictionary(p => p.ApplicationDefs[0].Flows[0].Id);
        }

        [Fact]
        public void FlowTurnedOffIsDisabledAfterReloadSharedOneByItsSwitchPersonalOneInItsFile()
        {
            WriteProfiles();
            Dictionary<string, CALDADORProfile> loaded = Load();
            Assert.Equal(CALDADORAppScope.Custom, loaded["shared-1"].ApplicationDefs[0].Scope);
            Assert.Null(loaded["shared-1"].Disabled);

            FlowSwitchUtil.Switch(loaded["shared-1"], false);
            FlowSwitchUtil.Switch(loaded["mine-1"], false);
            loaded = Load();
            // ReloadProfile offers no flow of a disabled profile.
            Assert.True(loaded["shared-1"].Disabled);
            Assert.True(loaded["mine-1"].Disabled);
            Assert.True(FlowSwitchUtil.Contains("shared-1"));
            Assert.False(FlowSwitchUtil.Contains("mine-1"));

            FlowSwitchUtil.Switch(loaded["shared-1"], true);
            Assert.False(Load()["shared-1"].Disabled);
        }

        [Fact]
        public void HotkeyOfTheUserOverridesTheSharedProfilesOnly()
        {
            WriteProfiles();
            var own = new CALDADORHotkey { Key = Key.F2, Modifiers = ModifierKeys.Alt | ModifierKeys.Shift };
            KeyboardUtil.WriteHotkey("shared-1", own);
            KeyboardUtil.WriteHotkey("mine-1", own);

            Dictionary<string, CALDADORProfile> loaded = Load();
            CALDADORHotkey shared = loaded["shared-1"].ApplicationDefs[0].Flows[0].Hotkey;
            Assert.Equal(Key.F2, shared.Key);
            Assert.Equal(ModifierKeys.Alt | ModifierKeys.Shift, shared.Modifiers);
            Assert.True(shared.Valid);
            // A personal profile is the user's own: its file's hotkey stays.
            CALDADORHotkey mine = loaded["mine-1"].ApplicationDefs[0].Flows[0].Hotkey;
            Assert.Equal(Key.F1, mine.Key);
            Assert.Equal(ModifierKeys.Control, mine.Modifiers);
        }

        [Fact]
        public void PendingFlowIsGoneAfterTerminateAndItsPromptWithdrawn()
        {
            var handler = new Prompts();
            MonitorService service = Test.Service(MonitorServiceOptions.FromCommandLine(new string[0]), handler);
            var next = new CALDADORFlowDef { Id = "next-1", Name = "Next" };
            // The profiles define the next flow; the timer queues it when a flow leading to it ends.
            service.Field<ConcurrentDictionary<string, CALDADORFlowDef>>("_allDefinedFlows")[next.Id] = next;
            service.Field<ConcurrentDictionary<string, PendingFlowContext>>("_pendingFlows")[next.Id] = new PendingFlowContext(Test.Context());
            Assert.Equal(1, service.GetPendingFlowCount());
            Assert.Same(next, Assert.Single(service.GetPendingFlows()));

            Assert.True(service.TerminatePendingFlow("next-1"));
            Assert.Equal(0, service.GetPendingFlowCount());
            Assert.Empty(service.GetPendingFlows());
            RequireUserContinueFlowEventsArgs closed = Assert.Single(handler.Requests);
            Assert.True(closed.Close);
            Assert.Same(next, closed.FlowDef);
            Assert.False(service.TerminatePendingFlow("next-1"));
        }
    }
}
