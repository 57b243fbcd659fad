/*
 * Forwards a validation key and an optional trial code unchanged to the License base constructor.
 */
namespace Telmevio.Licensing
{
    public class CheckUpLicense : License
    {
        /// <summary>
        /// When no trial code is given, an empty string is passed instead of null.
        /// </summary>
        public CheckUpLicense(string validationkey) : base(validationkey, string.Empty)
        {

        }
        public CheckUpLicense(string validationkey, string trialLicenseCode) : base(validationkey, trialLicenseCode)
        {

        }

    }
}
