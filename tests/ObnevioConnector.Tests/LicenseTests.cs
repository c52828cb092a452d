using Obnevio.Connector.Utils;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void CheckLicenseLeavesTheProgramUnlicensed()
        {
            var license = new LicenseUtil();
            license.CheckLicense();
            Assert.False(license.Validated);
        }
    }
}
