using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Obnevio.Connector.Utils;
using Xunit;

namespace ObnevioConnector.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// A licence file beside the running program (under the test runner: mono) for this product and version is read,
        /// and the licence reader refuses its signature.
        /// </summary>
        [Fact]
        public void CheckLicenseLeavesTheProgramUnlicensed()
        {
            string file = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "obnevio-test-" + Guid.NewGuid().ToString("N") + ".licx");
            File.WriteAllText(file, "ProductID=75\nVersion=11.0\nSerial=T-1\nCompany=Test Ltd\n");
            var license = new LicenseUtil();
            try
            {
                license.CheckLicense();
            }
            finally
            {
                File.Delete(file);
            }

            Assert.NotNull(typeof(LicenseUtil).GetField("_lic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(license));
            Assert.False(license.Validated);
            Assert.Null(license.Serial);
        }
    }
}
