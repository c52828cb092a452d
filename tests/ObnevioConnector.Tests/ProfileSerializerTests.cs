/*
 * Profile XML files written into each test's own temp folder are loaded the way the command line
 * does it: FromCommandLine with /dir names the folder, then LoadProfile reads the files and
 * SortProfiles orders the loaded profiles. The tests then read the resulting model. One test
 * checks how the stored element and attribute names map onto the model's properties. The other
 * checks that files the schema refuses, and an app def with no flows, are kept in the list but
 * marked InvalidProfile rather than dropped.
 */
using System.IO;
using System.Linq;
using System.Windows.Input;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class ProfileSerializerTests : TempFolderTests
    {
        /// <summary>
        /// A profile file as stored loads from a profile folder: the stored names of its elements and attributes are
        /// those of the files users already have.
        /// </summary>
        [Fact]
        public void StoredProfileLoadsFromAProfileFolder()
        {
            File.WriteAllText(Path.Combine(Dir, "Invoices.xml"), @"<?xml version=""1.0"" encoding=""utf-8""?>
<Profile schemaversion=""2.0"">
  <Apps>
    <AppDef pname=""notepad"" wtitle=""Invoice.*"">
      <Flows>
        <FlowDef id=""flow-1"" name=""Read invoice"">
          <Hotkey><Key>F8</Key><Modifiers>Control</Modifiers></Hotkey>
          <Steps>
            <StepDef type=""ReadControl"">
              <Attributes><Attribute name=""Timeout"" value=""30"" /></Attributes>
              <Elements>
                <Element name=""%(Invoice)"">
                  <Attributes><Attribute name=""Condition"" value=""/Root[1]"" /></Attributes>
                  <Children><Child name=""Child"" /></Children>
                </Element>
              </Elements>
            </StepDef>
          </Steps>
        </FlowDef>
      </Flows>
    </AppDef>
  </Apps>
</Profile>");
            // The options must be built with /dir before LoadProfile runs, since /dir gives the
            // folder that LoadProfile reads.
            var options = MonitorServiceOptions.FromCommandLine(new[] { "/dir", Dir });
            options.LoadProfile();
            options.SortProfiles();

            // The app def's name is taken from the file name, so Invoices.xml yields "Invoices".
            // The stored pname lands on the flow's ProcessName, not on the app def.
            CALDADORAppDef appDef = Assert.Single(Assert.Single(options.Profiles).ApplicationDefs);
            Assert.Equal(CALDADORAppStatus.Valid, appDef.Valid);
            Assert.Equal("Invoices", appDef.Name);
            Assert.Equal("Invoice.*", appDef.WindowTitle);
            CALDADORFlowDef flow = Assert.Single(appDef.Flows);
            Assert.Equal("flow-1", flow.Id);
            Assert.Equal("notepad", flow.ProcessName);
            // The Hotkey's stored Key and Modifiers texts become the WPF Key and ModifierKeys
            // values.
            Assert.Equal(Key.F8, flow.Hotkey.Key);
            Assert.Equal(ModifierKeys.Control, flow.Hotkey.Modifiers);
            CALDADORStepDef step = Assert.Single(flow.Steps);
            Assert.Equal("ReadControl", step.Type);
            // Name and value are joined into one string so that a failure shows both of them at
            // once.
            Assert.Equal("Timeout=30", Assert.Single(step.Attributes).Name + "=" + step.Attributes[0].Value);
            CALDADORElementDef element = Assert.Single(step.Elements);
            Assert.Equal("%(Invoice)", element.Name);
            Assert.Equal("Condition=/Root[1]", Assert.Single(element.Attributes).Name + "=" + element.Attributes[0].Value);
            Assert.Equal("Child", Assert.Single(element.Children).Name);
        }

        /// <summary>
        /// Profiles are checked against the schema as they load: a file with an element the model has no place for is
        /// listed as an invalid profile, a good file beside it loads.
        /// </summary>
        [Fact]
        public void AProfileTheSchemaRefusesLoadsAsInvalid()
        {
            File.WriteAllText(Path.Combine(Dir, "Bad.xml"), @"<Profile>
  <Apps>
    <AppDef>
      <Flows><FlowDef id=""flow-bad""><Steps><StepDef type=""Input""><Attributes /><Bogus /></StepDef></Steps></FlowDef></Flows>
    </AppDef>
  </Apps>
</Profile>");
            File.WriteAllText(Path.Combine(Dir, "Good.xml"), @"<Profile>
  <Apps>
    <AppDef>
      <Flows><FlowDef id=""flow-good""><Steps><StepDef type=""Input""><Attributes /></StepDef></Steps></FlowDef></Flows>
    </AppDef>
  </Apps>
</Profile>");
            // The schema allows an app def without flows; such a profile has no flow to run.
            File.WriteAllText(Path.Combine(Dir, "Empty.xml"), "<Profile><Apps><AppDef><Flows /></AppDef></Apps></Profile>");
            var options = MonitorServiceOptions.FromCommandLine(new[] { "/dir", Dir });
            options.LoadProfile();
            options.SortProfiles();

            // Each profile is picked by its app def's name rather than by its position, because
            // the test does not assert the order that SortProfiles gives.
            Assert.Equal(CALDADORAppStatus.InvalidProfile, options.Profiles.Single(p => p.ApplicationDefs[0].Name == "Bad").ApplicationDefs[0].Valid);
            Assert.Equal(CALDADORAppStatus.Valid, options.Profiles.Single(p => p.ApplicationDefs[0].Name == "Good").ApplicationDefs[0].Valid);
            // The flowless profile is matched by its file path, and its app def is still marked
            // InvalidProfile.
            Assert.Equal(CALDADORAppStatus.InvalidProfile, options.Profiles.Single(p => p.ApplicationDefs[0].Path.EndsWith("Empty.xml")).ApplicationDefs[0].Valid);
        }
    }
}
