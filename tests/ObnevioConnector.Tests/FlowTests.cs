using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Obnevio.Connector.LocalResources;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Service.Works;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>The command line's options and runs, flows that MonitorService.CreateFlow starts, and tokens handed between flows.</summary>
    public class FlowTests : TempFolderTests
    {
        private static readonly string User = WindowsIdentity.GetCurrent().Name;

        private static CALDADORStepDef UserTokenStep() => Test.Step("LoadSystemTokens").With("%(User)", "TokenProperty", "User");

        /// <summary>A shell command that writes text into the file when it is whole (ExecuteProgram does not wait for it).</summary>
        private static CALDADORStepDef Shell(string text, string file) =>
            Test.Step("ExecuteProgram", "Program", "/bin/sh", "Arguments", "-c \"printf '%s' '" + text + "' > " + file + ".part && mv " + file + ".part " + file + "\"");

        private static string WaitForFile(string path)
        {
            Assert.True(SpinWait.SpinUntil(() => File.Exists(path), 10000));
            return File.ReadAllText(path);
        }

        /// <summary>Writes the profile of the flow Echo of the steps into the profile folder.</summary>
        private void SaveProfile(params CALDADORStepDef[] steps)
        {
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "sh", Flows = { new CALDADORFlowDef { Id = "flow-1", Name = "Echo", Steps = steps.ToList() } } });
            CALDADORSerializer.Serialize(profile, Path.Combine(Profiles, "Echo.xml"));
        }

        private string Profiles => Directory.CreateDirectory(Path.Combine(Dir, "profiles")).FullName;

        /// <summary>The command line's run over the profile folder, handed to the MonitorService; the flow's context once it ended, or null.</summary>
        private FlowContext RunFromCommandLine(string expectedError, params string[] args)
        {
            var options = MonitorServiceOptions.FromCommandLine(new[] { "/dir", Profiles }.Concat(args).ToArray());
            options.LoadProfile();
            MonitorService service = Test.Service(options, null);
            Assert.Equal(expectedError, CmdLauncher.Run(options, service));
            return Started(service);
        }

        /// <summary>The context of the flow that the service started without a window, once it ended; null when it started none.</summary>
        private static FlowContext Started(MonitorService service)
        {
            if (!service.Field<Dictionary<int, List<FlowContext>>>("_runningFlows").TryGetValue(-1, out List<FlowContext> flows))
                return null;
            FlowContext context = Assert.Single(flows);
            Assert.True(SpinWait.SpinUntil(() => context.IsComplete, 30000));
            return context;
        }

        [Fact]
        public void CommandLineSwitchesBecomeOptions()
        {
            var opt = MonitorServiceOptions.FromCommandLine(new[]
            {
                "/NoHook", "-console", "/c", "fr-FR", "/rpi", "flow-7",
                "/tn", "Invoice", "/tv", "100", "/TV", "200", "/tp", "#", "/tp", "ignored",
                "/tn", "Customer", "/tt", "String", "/tv", "ACME Ltd",
                "/importfile", "a.pdf", "/ImportFile", "b.pdf",
                "/rpn"
            });

            Assert.True(opt.DisableHook);
            Assert.True(opt.HideUI);
            Assert.False(opt.DisableValidate);
            Assert.Equal("fr-FR", opt.Culture.Name);
            Assert.Equal("flow-7", opt.RunProfileFromId);
            Assert.Equal(2, opt.InputTokens.Count);
            Assert.Equal(new[] { "100", "200" }, opt.InputTokens["Invoice"].TokenValue);
            Assert.Equal("#", opt.InputTokens["Invoice"].Pattern);
            Assert.Equal(new[] { "ACME Ltd" }, opt.InputTokens["Customer"].TokenValue);
            Assert.Equal("String", opt.InputTokens["Customer"].Type);
            Assert.Equal(new[] { "a.pdf", "b.pdf" }, opt.ImportSourceFiles);
            // A value switch given last has no value and is ignored.
            Assert.Null(opt.RunProfileFromName);
        }

        /// <summary>
        /// /rpp runs the file's flow without a window: /tn /tv and the /tff file give its tokens (two values are joined,
        /// an unknown token stays as it is), /importfile the files it imports.
        /// </summary>
        [Fact]
        public void CommandLineRunsTheFlowOfAProfileFileWithItsTokensAndImportFiles()
        {
            string file = Path.Combine(Dir, "Import.xml"), source = Path.Combine(Dir, "scan.txt"), echoed = Path.Combine(Dir, "echo.txt"), tokens = Path.Combine(Dir, "tokens.xml");
            CALDADORSerializer.Serialize(new LFCInputOutput { TokenValues = { Test.Token("%(Customer)", "Acme") } }, tokens);
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "COMMAND", Flows = { new CALDADORFlowDef { Id = "flow-cmd", Name = "Import", Steps =
            {
                UserTokenStep(), Shell("%(User) %(Invoice) %(Customer) %(Nobody)", echoed)
            } } } });
            CALDADORSerializer.Serialize(profile, file);

            FlowContext context = RunFromCommandLine(null, "/rpp", file, "/tn", "Invoice", "/tv", "A-7", "/tv", "A-8", "/tff", tokens, "/importfile", source);
            Assert.True(context.RunSuccess);
            // An import step of a flow the service starts shows a WPF progress window: the import of these files is
            // tested where a flow is given them without the service.
            Assert.Equal(new[] { source }, context.ImportSourceFiles);
            Assert.Equal(User + " A-7;A-8 Acme %(Nobody)", WaitForFile(echoed));
        }

        /// <summary>/rpi of a flow that isn't loaded, or /rpp of a file that isn't there, runs nothing.</summary>
        [Fact]
        public void CommandLineRunOfAFlowThatIsNotFoundIsRefused()
        {
            Assert.Null(RunFromCommandLine(LFCDialogRes.Error_CmdLaunch_FlowNotFound_Id, "/rpi", "flow-gone"));
            Assert.Null(RunFromCommandLine(LFCDialogRes.Error_CmdLaunch_FlowNotFound_Path, "/rpp", Path.Combine(Dir, "missing-profile.xml")));
        }

        /// <summary>/rpn finds a loaded flow by its name; a token file that can't be read runs nothing.</summary>
        [Fact]
        public void CommandLineRunWhoseTokenFileCannotBeReadIsRefused()
        {
            SaveProfile(UserTokenStep());
            Assert.Null(RunFromCommandLine(LFCDialogRes.Error_CmdLaunch_FailLoadTokens, "/rpn", "Echo", "/tff", Path.Combine(Dir, "missing.xml")));
        }

        /// <summary>
        /// A flow that a finished flow leads to takes the finished flow's tokens over those it is started with, when the
        /// service starts it; its continue prompt is closed.
        /// </summary>
        [Fact]
        public void FollowUpFlowReceivesTheFinishedFlowsTokens()
        {
            string output = Path.Combine(Dir, "tokens.xml");
            var finished = new FlowContext(new CALDADORFlowDef { Id = "flow-1", NextId = "flow-2" }, null);
            Assert.True(new LoadSystemTokens(UserTokenStep()).Execute(finished));
            var prompts = new Prompts();
            MonitorService service = Test.Service(MonitorServiceOptions.FromCommandLine(new string[0]), prompts);
            service.Field<ConcurrentDictionary<string, PendingFlowContext>>("_pendingFlows")["flow-2"] = new PendingFlowContext(finished);
            finished.Dispose();

            var next = new CALDADORFlowDef { Id = "flow-2", Steps = { Test.Step("Output", "FilePath", output) } };
            Assert.True(service.CreateFlow(next, -1, new List<LFCTokenValue> { Test.Token("%(User)", "given") }));
            Assert.True(Started(service).RunSuccess);

            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            Assert.Equal(new[] { User }, Assert.Single(written.TokenValues, t => t.Name == "%(User)").Value);
            Assert.Equal(0, service.GetPendingFlowCount());
            Assert.True(Assert.Single(prompts.Requests).Close);
        }

        [Fact]
        public void InputStepReadsWhatOutputStepWrote()
        {
            string file = Path.Combine(Dir, "io", "tokens.xml");
            var first = Test.Context();
            LFCTokenValue total = Test.Token("%(Total)", "1.5", "2");
            total.Type = LFCTokenType.Number;
            first.AddOrUpdateToken("%(Total)", total);
            Assert.True(new OutputTokens(Test.Step("Output", "FilePath", file)).Execute(first));

            var second = Test.Context();
            Assert.True(new InputTokens(Test.Step("Input", "FilePath", file)).Execute(second));

            Assert.True(second.TryGetToken("%(Total)", out total));
            Assert.Equal(LFCTokenType.Number, total.Type);
            Assert.Equal("1.5/2", new TokenUtility(second).SubstituteTokens("LFCReStr(i,*%(Total;#[i]#)*,/)", true));
            var missing = Assert.Throws<CALDADORServiceException>(() => new InputTokens(Test.Step("Input", "FilePath", file + ".gone")).Execute(second));
            Assert.Equal(CALDADORServiceErrorCode.PathNotExisted, missing.ErrorCode);
        }
    }
}
