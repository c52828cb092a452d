using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Service.Works;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>The command line's options, and flows run from a profile folder as MonitorService.CreateFlow starts them.</summary>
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

        /// <summary>
        /// Loads the profile folder and runs its flow with the command line's tokens as the program's start hands
        /// them to CreateFlow; error boxes go to a dispatcher that never runs.
        /// </summary>
        private FlowContext Run(string[] args, params CALDADORStepDef[] steps)
        {
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "sh", Flows = { new CALDADORFlowDef { Id = "flow-1", Name = "Echo", Steps = steps.ToList() } } });
            CALDADORSerializer.Serialize(profile, Path.Combine(Dir, "Echo.xml"));
            var options = MonitorServiceOptions.FromCommandLine(new[] { "/dir", Dir }.Concat(args).ToArray());
            options.LoadProfile();
            options.SortProfiles();

            CALDADORAppDef appDef = Assert.Single(Assert.Single(options.Profiles).ApplicationDefs);
            Assert.Equal(CALDADORAppStatus.Valid, appDef.Valid);
            Assert.Equal("Echo", appDef.Name);
            Assert.Equal("sh", appDef.Flows[0].ProcessName);
            Assert.Empty(options.CustomProfileDirectories);
            var context = new FlowContext(appDef.Flows[0], Dispatcher.CurrentDispatcher);
            foreach (var token in options.InputTokens.Values)
                context.AddOrUpdateToken(token.TokenName, new LFCTokenValue { Name = token.TokenName, Value = token.TokenValue, Pattern = token.Pattern });
            return Test.Run(context);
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

        /// <summary>Command-line tokens with two values are joined; an unknown token stays as it is.</summary>
        [Fact]
        public void FlowFromProfileFolderWritesSubstitutedTokens()
        {
            string echoed = Path.Combine(Dir, "echo.txt"), output = Path.Combine(Dir, "out", "tokens.xml");

            var context = Run(new[] { "/tn", "Invoice", "/tv", "A-7", "/tv", "A-8" },
                UserTokenStep(), Shell("%(User) %(Invoice) %(Nobody)", echoed), Test.Step("Output", "FilePath", output));

            Assert.True(context.RunSuccess);
            Assert.Equal(User + " A-7;A-8 %(Nobody)", WaitForFile(echoed));
            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            Assert.Contains(written.TokenValues, t => t.Name == "%(User)" && t.Value[0] == User);
        }

        [Fact]
        public void FollowUpFlowReceivesTheFinishedFlowsTokens()
        {
            string output = Path.Combine(Dir, "tokens.xml");
            var finished = new FlowContext(new CALDADORFlowDef { Id = "flow-1", NextId = "flow-2" }, null);
            Assert.True(new LoadSystemTokens(UserTokenStep()).Execute(finished));
            var pending = new PendingFlowContext(finished);
            finished.Dispose();

            var next = new FlowContext(new CALDADORFlowDef { Id = "flow-2" }, null);
            next.AddOrUpdateToken("%(User)", Test.Token("%(User)", "given"));
            using (pending)
                next = pending.UpdateFlowContext(next);
            Assert.True(new OutputTokens(Test.Step("Output", "FilePath", output)).Execute(next));

            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            Assert.Equal(new[] { User }, Assert.Single(written.TokenValues).Value);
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
