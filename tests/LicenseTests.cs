/*
 * Checks CheckUpLicense with keys signed by LicenseKeys. A good key sets the name, trial flag and
 * status text, and a key with the trial code counts as trial. Altered, malformed, empty, expired
 * and foreign-signed keys are all refused, each with its own status text.
 */
using System;
using Telmevio.Licensing;
using Xunit;

namespace Telmevio.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void SignedKeyIsAcceptedWithItsValues()
        {
            // The second argument names the trial code, so the later key with Code=TRIAL makes
            // IsTrial true.
            var license = new CheckUpLicense(LicenseKeys.ValidationKey, "TRIAL");
            Assert.True(license.Activate(LicenseKeys.Key()));
            Assert.True(license.IsValid);
            Assert.False(license.IsTrial);
            Assert.Equal("Test Customer", license.Name);
            Assert.Equal("Licensed to Test Customer until " + DateTime.Today.AddDays(30).ToString("yyyy-MM-dd") + ".", license.StatusText);

            Assert.True(license.Activate(LicenseKeys.Key(code: "TRIAL")));
            Assert.True(license.IsTrial);
            // Built without a trial code, the license must not treat an empty Code as trial.
            var noTrialCode = new CheckUpLicense(LicenseKeys.ValidationKey);
            noTrialCode.Activate(LicenseKeys.Key(code: ""));
            Assert.False(noTrialCode.IsTrial);
        }

        [Fact]
        public void ChangedMalformedEmptyOrExpiredKeysAreRefused()
        {
            var license = new CheckUpLicense(LicenseKeys.ValidationKey);
            var key = LicenseKeys.Key();
            var parts = key.Split('.');
            // Replaces MaxDocuments=0 with MaxDocuments=9 in the decoded payload but keeps the old
            // signature, so the data no longer matches what was signed.
            var changed = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(
                System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(parts[0])).Replace("MaxDocuments=0", "MaxDocuments=9"))) + "." + parts[1];

            // parts[0] alone is a payload with no dot and no signature.
            foreach (var refused in new[] { changed, "not a key", parts[0] })
            {
                Assert.False(license.Activate(refused));
                Assert.False(license.IsValid);
                Assert.Equal("Invalid license key.", license.StatusText);
            }
            Assert.False(license.Activate(""));
            Assert.Equal("No license key.", license.StatusText);
            // The signature is valid but the date is past, and the status text repeats that expiry
            // date.
            Assert.False(license.Activate(LicenseKeys.Sign("Name=Old\nExpires=2020-01-31")));
            Assert.Equal("License expired on 2020-01-31.", license.StatusText);
            // A public key from an unrelated 1024-bit pair must refuse a key signed by the tests'
            // pair.
            Assert.False(new CheckUpLicense(new System.Security.Cryptography.RSACryptoServiceProvider(1024).ToXmlString(false)).Activate(key));
        }
    }
}
