using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Threading;
using Obnevio.Connector.Models;
using Obnevio.Connector.Service;
using Xunit;

namespace ObnevioConnector.Tests
{
    /// <summary>
    /// Flows run as MonitorService.CreateFlow starts them.
    /// </summary>
    public class FlowTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "h5a-" + Guid.NewGuid().ToString("N"));

        static FlowTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "h5a-registry"));
        }

        public FlowTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Loads the profile folder and runs its flow as CreateFlow does; error boxes go to a
        /// dispatcher that never runs.
        /// </summary>
        private FlowContext Run(string[] args, params CALDADORStepDef[] steps)
        {
            var flow = new CALDADORFlowDef { Id = "flow-1", Name = "Echo", Steps = new List<CALDADORStepDef>(steps) };
            var profile = new CALDADORProfile();
            profile.ApplicationDefs.Add(new CALDADORAppDef { ProcessName = "sh", Flows = new List<CALDADORFlowDef> { flow } });
            CALDADORSerializer.Serialize(profile, Path.Combine(_dir, "Echo.xml"));
            var options = MonitorServiceOptions.FromCommandLine(args);
            options.LoadProfile();
            options.SortProfiles();

            var context = new FlowContext(options.Profiles[0].ApplicationDefs[0].Flows[0], Dispatcher.CurrentDispatcher);
            foreach (var token in FlowRuntimeTests.Tokens(options))
                context.AddOrUpdateToken(token.Name, token);
            new Flow().Execute(context);
            for (int i = 0; i < 300 && !context.IsComplete; i++)
                Thread.Sleep(100);
            Assert.True(context.IsComplete);
            return context;
        }

        [Fact]
        public void FlowFromProfileFolderWritesSubstitutedTokens()
        {
            string echoed = Path.Combine(_dir, "echo.txt"), output = Path.Combine(_dir, "out", "tokens.xml");

            var context = Run(new[] { "/dir", _dir, "/tn", "Invoice", "/tv", "A-7" },
                FlowRuntimeTests.UserTokenStep(),
                FlowRuntimeTests.Step("ExecuteProgram", "Program", "/bin/sh", "Arguments", "-c \"printf '%s' '%(User) %(Invoice)' > " + echoed + "\""),
                FlowRuntimeTests.Step("Output", "FilePath", output));

            string user = WindowsIdentity.GetCurrent().Name;
            Assert.True(context.RunSuccess);
            Assert.Equal(user + " A-7", FlowRuntimeTests.WaitForFile(echoed));
            var written = (LFCInputOutput)CALDADORSerializer.Deserialize(output, typeof(LFCInputOutput));
            Assert.Contains(written.TokenValues, t => t.Name == "%(User)" && t.Value[0] == user);
        }

        [Fact]
        public void FailedStepStopsTheFlow()
        {
            string output = Path.Combine(_dir, "tokens.xml");

            var context = Run(new[] { "/dir", _dir },
                FlowRuntimeTests.Step("ExecuteProgram", "Program", Path.Combine(_dir, "missing")),
                FlowRuntimeTests.Step("Output", "FilePath", output));

            Assert.False(context.RunSuccess);
            Assert.False(File.Exists(output));
        }
    }
}
