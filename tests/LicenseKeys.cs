/*
 * Builds signed license keys for the tests: the payload's UTF-8 bytes and their RSA SHA-256
 * signature are each Base64 encoded and joined by a dot. ValidationKey gives the matching public
 * key as XML.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Telmevio.Tests
{
    /// <summary>
    /// The tests' own RSA key pair: its public key validates the keys that it signs.
    /// </summary>
    public static class LicenseKeys
    {
        /// <summary>
        /// The pair is created once, when the class is first used, so keys from one test run
        /// validate only against that run's ValidationKey.
        /// </summary>
        private static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider(2048);

        public static string ValidationKey => Rsa.ToXmlString(false);

        public static string Sign(string payload)
        {
            var data = Encoding.UTF8.GetBytes(payload);
            // The signature covers the raw payload bytes, so changing any character of the decoded
            // payload breaks validation.
            return Convert.ToBase64String(data) + "." + Convert.ToBase64String(Rsa.SignData(data, CryptoConfig.MapNameToOID("SHA256")));
        }

        public static string Key(string features = "Stamps,Tiff,Zip,SearchCriteria", int maxDocuments = 0, string code = "FULL")
        {
            // Expires is always 30 days after today, so the key is current whenever the tests run;
            // the defaults give Code=FULL and MaxDocuments=0.
            return Sign("Name=Test Customer\nCode=" + code + "\nExpires=" + DateTime.Today.AddDays(30).ToString("yyyy-MM-dd") +
                        "\nFeatures=" + features + "\nMaxDocuments=" + maxDocuments);
        }
    }
}
