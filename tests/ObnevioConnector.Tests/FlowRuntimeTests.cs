using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Obnevio.Connector.Service.Works;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class FlowRuntimeTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "h5a-" + Guid.NewGuid().ToString("N"));

        static FlowRuntimeTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "h5a-registry"));
        }

        public FlowRuntimeTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        internal static CALDADORStepDef Step(string type, params string[] attributes)
        {
            var step = new CALDADORStepDef { Type = type };
            for (int i = 0; i < attributes.Length; i += 2)
                step.Attributes.Add(new CALDADORAttributeDef { Name = attributes[i], Value = attributes[i + 1] });
            return step;
        }

        internal static CALDADORStepDef UserTokenStep()
        {
            var step = Step("LoadSystemTokens");
            var element = new CALDADORElementDef { Name = "%(User)" };
            element.Attributes.Add(new CALDADORAttributeDef { Name = "TokenProperty", Value = "User" });
            step.Elements.Add(element);
            return step;
        }

        /// <summary>
        /// The command-line tokens as the program's start hands them to CreateFlow.
        /// </summary>
        internal static List<LFCTokenValue> Tokens(MonitorServiceOptions options)
        {
            return options.InputTokens.Values.Select(t => new LFCTokenValue { Name = t.TokenName, Value = t.TokenValue, Pattern = t.Pattern }).ToList();
        }

        internal static string WaitForFile(string path)
        {
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.ReadAllText(path);
        }

        [Fact]
        public void ProfileFolderGivenWithDirIsLoaded()
        {
            var flow = new CALDADORFlowDef { Id = "flow-1", Name = "Echo" };
            flow.Steps.Add(UserTokenStep());
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "sh", Flows = new List<CALDADORFlowDef> { flow } });
            CALDADORSerializer.Serialize(profile, Path.Combine(_dir, "Echo.xml"));

            var options = MonitorServiceOptions.FromCommandLine(new[] { "/dir", _dir });
            options.LoadProfile();
            options.SortProfiles();

            var appDef = Assert.Single(Assert.Single(options.Profiles).ApplicationDefs);
            Assert.Equal(CALDADORAppStatus.Valid, appDef.Valid);
            Assert.Equal("Echo", appDef.Name);
            Assert.Equal("sh", Assert.Single(appDef.Flows).ProcessName);
            Assert.Empty(options.CustomProfileDirectories);
        }

        [Fact]
        public void CommandLineTokensReachTheProgramOfAStep()
        {
            string output = Path.Combine(_dir, "out.txt");
            var options = MonitorServiceOptions.FromCommandLine(new[] { "/tn", "Invoice", "/tv", "100", "/tv", "200" });
            var context = new FlowContext(new CALDADORFlowDef { Id = "flow-1" }, null);
            foreach (var token in Tokens(options))
                context.AddOrUpdateToken(token.Name, token);

            var work = new ExecuteProgram(Step("ExecuteProgram", "Program", "/bin/sh", "Arguments", "-c \"printf '%s' '%(Invoice) by %(Nobody)' > " + output + "\""));

            Assert.True(work.Execute(context));
            Assert.Equal("100;200 by %(Nobody)", WaitForFile(output));
        }

        [Fact]
        public void FollowUpFlowReceivesTheFinishedFlowsTokens()
        {
            string output = Path.Combine(_dir, "tokens.xml");
            var finished = new FlowContext(new CALDADORFlowDef { Id = "flow-1", NextId = "flow-2" }, null);
            Assert.True(new LoadSystemTokens(UserTokenStep()).Execute(finished));
            var pending = new PendingFlowContext(finished);
            finished.Dispose();

            var next = new FlowContext(new CALDADORFlowDef { Id = "flow-2" }, null);
            next.AddOrUpdateToken("%(User)", new LFCTokenValue { Name = "%(User)", Value = { "given" } });
            using (pending)
                next = pending.UpdateFlowContext(next);
            Assert.True(new OutputTokens(Step("Output", "FilePath", output)).Execute(next));

            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            var user = Assert.Single(written.TokenValues);
            Assert.Equal(new[] { WindowsIdentity.GetCurrent().Name }, user.Value);
        }

        [Fact]
        public void InputStepReadsWhatOutputStepWrote()
        {
            string file = Path.Combine(_dir, "io", "tokens.xml");
            var first = new FlowContext(new CALDADORFlowDef { Id = "flow-1" }, null);
            first.AddOrUpdateToken("%(Total)", new LFCTokenValue { Name = "%(Total)", Type = LFCTokenType.Number, Value = { "1.5", "2" } });
            Assert.True(new OutputTokens(Step("Output", "FilePath", file)).Execute(first));

            var second = new FlowContext(new CALDADORFlowDef { Id = "flow-2" }, null);
            Assert.True(new InputTokens(Step("Input", "FilePath", file)).Execute(second));

            Assert.True(second.TryGetToken("%(Total)", out LFCTokenValue total));
            Assert.Equal(LFCTokenType.Number, total.Type);
            Assert.Equal("1.5/2", new TokenUtility(second).SubstituteTokens("LFCReStr(i,*%(Total;#[i]#)*,/)", true));
            var missing = Assert.Throws<CALDADORServiceException>(() => new InputTokens(Step("Input", "FilePath", file + ".gone")).Execute(second));
            Assert.Equal(CALDADORServiceErrorCode.PathNotExisted, missing.ErrorCode);
        }

        private class ReadLater : IWork
        {
            public int Runs;

            public string WorkName { get { return null; } }

            public bool Execute(FlowContext context)
            {
                Runs++;
                context.AddOrUpdateToken("%(Amount)", new LFCTokenValue { Name = "%(Amount)", Type = LFCTokenType.Integer, Value = { "12", "", "x%(Other)", "twelve" } });
                return true;
            }
        }

        [Fact]
        public void DeferredWorkRunsWhenItsTokenIsNeeded()
        {
            var context = new FlowContext(new CALDADORFlowDef { Id = "flow-1" }, null);
            var work = new ReadLater();
            context.AddOrUpdateDeferredWork(new DeferredExecutionIdentifier(DeferredExecutionIdentifier.Category_ReadToken, "%(Amount)"), work);
            var tokens = new TokenUtility(context);

            Assert.Equal("no amount", tokens.SubstituteTokens("no amount", true));
            Assert.Equal(0, work.Runs);
            Assert.Equal("12;;x%(Other);twelve", tokens.SubstituteTokens("%(Amount)", true));
            Assert.Equal(1, work.Runs);

            context.TryGetToken("%(Amount)", out LFCTokenValue amount);
            var error = Assert.Throws<CALDADORServiceException>(() => tokens.ParseRawValues(amount));
            Assert.Equal(CALDADORServiceErrorCode.FailParseTokenValue, error.ErrorCode);
            amount.Value.RemoveAt(3);
            Assert.Equal(new object[] { 12, "", "x%(Other)" }, tokens.ParseRawValues(amount));
        }
    }
}
