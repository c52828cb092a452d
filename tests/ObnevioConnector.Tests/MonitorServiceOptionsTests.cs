using System;
using System.IO;
using Obnevio.Connector.Service;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class MonitorServiceOptionsTests
    {
        static MonitorServiceOptionsTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "h5b-registry"));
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
    }
}
