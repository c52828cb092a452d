using Obnevio.Connector.Service;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class LoadWindowTokensTests
    {
        /// <summary>
        /// Every flow starts with LoadWindowTokens. Without UI Automation (the stand-ins copied beside the tests) a window
        /// without an automation element gives an empty title and URL; a missing UIAutomationClient throws instead.
        /// </summary>
        [Fact]
        public void QueryWindowInfo_WindowWithoutAutomationElement_GivesEmptyTitleAndUrl()
        {
            LoadWindowTokens.QueryWindowInfo(-1, out string title, out string url);

            Assert.Equal("", title);
            Assert.Equal("", url);
        }
    }
}
