using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Obnevio.Connector.Models;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class ProfileSerializerTests : TempFolderTests
    {
        [Fact]
        public void ProfileWithTwoApplicationsIsWrittenAndReadBack()
        {
            var step = Test.Step("ReadControl", "Timeout", "30").With("Invoice", "Token", "%(Invoice)");
            step.Elements[0].Children.Add(new CALDADORElementDef { Name = "Child" });
            var flow = new CALDADORFlowDef { Id = "flow-1", Name = "Read invoice", Hotkey = new CALDADORHotkey { Key = Key.F8, Modifiers = ModifierKeys.Control } };
            flow.Steps.Add(step);
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "notepad", WindowTitle = "Invoice.*", Flows = new List<CALDADORFlowDef> { flow } });
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "chrome", URL = "http://127.0.0.1/*" });
            string file = Path.Combine(Dir, "profile.xml");
            CALDADORSerializer.Serialize(profile, file);
            var read = (CALDADORProfile)CALDADORSerializer.Deserialize(file, typeof(CALDADORProfile));

            Assert.Equal(2, read.ApplicationDefs.Count);
            Assert.Equal("chrome", read.ApplicationDefs[1].ProcessName);
            var readFlow = Assert.Single(read.ApplicationDefs[0].Flows);
            Assert.Equal("flow-1", readFlow.Id);
            var readStep = Assert.Single(readFlow.Steps);
            Assert.Equal("ReadControl", readStep.Type);
            Assert.Equal("30", Assert.Single(readStep.Attributes).Value);
            var readElement = Assert.Single(readStep.Elements);
            Assert.Equal("%(Invoice)", Assert.Single(readElement.Attributes).Value);
            Assert.Equal("Child", Assert.Single(readElement.Children).Name);
            Assert.True(readFlow.Hotkey.Valid);
            Assert.True(readFlow.Hotkey.SameAs(flow.Hotkey));
        }
    }
}
