/*
 * Tests LicenseService. With no stored key the license is inactive and the edition is "Free".
 * Activate rejects blank or badly formed keys and returns a (false, message) tuple.
 */
using DriverPro.Services;
using Xunit;

namespace DriverPro.Tests
{
    public class LicenseServiceTests
    {
        private readonly LicenseService _lic = new();

        [Fact]
        public void NoKey_GivesFreeEdition()
        {
            var license = _lic.GetLicense();

            Assert.False(license.IsActivated);
            Assert.Equal("Free", license.Edition);
        }

        [Fact]
        public void Activate_RefusesEmptyAndMisshapenKeys()
        {
            const string badFormat = "Invalid key format. Use: XXXX-XXXX-XXXX-XXXX";

            // A key of only whitespace counts as empty.
            Assert.Equal((false, "Please enter a license key."), _lic.Activate("  ", "a@b.c"));
            // The email is valid in every case, so only the key decides the result. The failing
            // keys have three groups, a three-character group, and a non-alphanumeric "!".
            Assert.Equal((false, badFormat), _lic.Activate("ABCD-EFGH-IJKL", "a@b.c"));
            Assert.Equal((false, badFormat), _lic.Activate("ABCD-EFGH-IJKL-MNO", "a@b.c"));
            Assert.Equal((false, badFormat), _lic.Activate("ABCD-EFGH-IJKL-MN!P", "a@b.c"));
        }
    }
}
