/*
 * Round-trips a wizard connector through ProfileConverter. One application definition, whose
 * single flow switches to a second window half way, is split into two chained definitions, saved
 * as a profile file and loaded the way the service loads it. It is then converted back into one
 * wizard definition, which must leave the loaded profile unchanged.
 */
using System.IO;
using System.Linq;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Utils;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class ProfileConverterTests : TempFolderTests
    {
        [Fact]
        public void ConnectorReadingTwoWindowsIsStoredAsTwoChainedAppDefsAndLoadsBackIntoTheWizard()
        {
            // The wizard's shape: one flow that switches to a second window half way.
            var flow = new CALDADORFlowDef { Id = "flow-1", Name = "Look up invoice" };
            // The switch step names the second window by process, title and class; its ManuallyRun
            // flag and Instruction are expected to move to the second stored flow.
            var toCrm = Test.Step(CALDADORBuiltInStep.SwitchWorkingWindow, "ProcessName", "crm", "WindowTitle", "Customer.*", "WindowClass", "CrmMain", "PreferWeb", "False");
            toCrm.ManuallyRun = true;
            toCrm.Instruction = "Open the customer";
            flow.Steps.Add(Test.Step(CALDADORBuiltInStep.LoadSystemTokens));
            flow.Steps.Add(Test.Step(CALDADORBuiltInStep.ReadControl));
            flow.Steps.Add(toCrm);
            flow.Steps.Add(Test.Step(CALDADORBuiltInStep.ReadControl));
            flow.Steps.Add(Test.Step(CALDADORBuiltInStep.OpenWAUrl, "Url", "http://127.0.0.1/search?q={0}"));
            var wizardAppDef = new CALDADORAppDef { ProcessName = "erp", WindowTitle = "Invoice.*" };
            wizardAppDef.Flows.Add(flow);

            var profile = new CALDADORProfile();
            profile.ApplicationDefs.AddRange(ProfileConverter.ConvertAppDef(wizardAppDef));
            string file = Path.Combine(Dir, "profile.xml");
            CALDADORSerializer.Serialize(profile, file);
            // Loads as the service does: the /profile argument names the file, LoadProfile reads
            // it and SortProfiles orders the result.
            var opt = MonitorServiceOptions.FromCommandLine(new[] { "/profile", file });
            opt.LoadProfile();
            opt.SortProfiles();

            var appDefs = Assert.Single(opt.Profiles).ApplicationDefs;
            Assert.Equal(2, appDefs.Count);
            CALDADORFlowDef first = appDefs[0].Flows[0], second = appDefs[1].Flows[0];
            Assert.Equal("flow-1", first.Id);
            // The first flow keeps only the two steps before the switch and points through NextId
            // at the second flow, whose steps start with the switch step itself.
            Assert.Equal(2, first.Steps.Count);
            Assert.Equal(second.Id, first.NextId);
            Assert.NotEqual(first.Id, second.Id);
            Assert.Equal("crm", appDefs[1].ProcessName);
            Assert.Equal("Customer.*", appDefs[1].WindowTitle);
            Assert.Equal("CrmMain", appDefs[1].WindowClass);
            Assert.True(second.ManuallyRun);
            Assert.Equal("Open the customer", second.Instruction);
            Assert.Equal(new[] { "SwitchWorkingWindow", "ReadControl", "OpenWAUrl" }, second.Steps.Select(s => s.Type));

            // Converting back joins the chain into one flow of all five steps; the switch step
            // takes the second flow's flag and instruction and records that flow's id in
            // LoadedFlowId.
            Assert.True(ProfileConverter.TryConvertAppDefs(appDefs, out var loaded));
            Assert.Equal(new[] { "LoadSystemTokens", "ReadControl", "SwitchWorkingWindow", "ReadControl", "OpenWAUrl" }, loaded.Flows[0].Steps.Select(s => s.Type));
            var loadedSwitch = loaded.Flows[0].Steps[2];
            Assert.True(loadedSwitch.ManuallyRun);
            Assert.Equal("Open the customer", loadedSwitch.Instruction);
            Assert.Equal(second.Id, loadedSwitch.LoadedFlowId);
            // The running profile is not changed by loading it into the wizard.
            Assert.Equal(2, appDefs[0].Flows[0].Steps.Count);
            // The stored switch step was not ManuallyRun and stays so, though the loaded copy of
            // it is.
            Assert.False(appDefs[1].Flows[0].Steps[0].ManuallyRun);
        }
    }
}
