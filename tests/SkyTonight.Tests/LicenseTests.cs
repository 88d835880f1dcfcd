using System;
using Xunit;

namespace SkyTonight.Tests
{
    // Needs the stand-in licence server at SKYTONIGHT_LICENCE_API, which tests/run starts.
    public class LicenseTests
    {
        [Fact]
        public void AKeyIsRefusedWithTheServersMessage()
        {
            Assert.Equal("license_key not found: ABCD-1234", License.Activate(" ABCD-1234 "));
            Assert.False(License.IsLicensed);
        }

        [Fact]
        public void AnEmptyKeyOrAnUnreachableServerIsAnsweredForTheUser()
        {
            Assert.Equal("Please enter your licence key.", License.Activate(""));
            string api = Environment.GetEnvironmentVariable("SKYTONIGHT_LICENCE_API");
            Environment.SetEnvironmentVariable("SKYTONIGHT_LICENCE_API", "http://127.0.0.1:1/v1/licenses/");
            try
            {
                Assert.StartsWith("Couldn't reach the licence server: ", License.Activate("ABCD-1234"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("SKYTONIGHT_LICENCE_API", api);
            }
            Assert.False(License.IsLicensed);
        }
    }
}
