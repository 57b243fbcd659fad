using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Telmevio.Licensing
{
    /// <summary>
    /// A product licence. A key is a signed statement: the Base64 payload and the Base64 RSA
    /// signature (PKCS#1, SHA-256) of its bytes, joined by a dot. The payload holds lines of
    /// Name=, Code=, Expires= (yyyy-MM-dd, empty for no expiry), Features= (comma separated) and
    /// MaxDocuments= (0 for no limit). It is verified with the validation key, an RSA public key
    /// in XML form.
    /// </summary>
    public class License
    {
        private readonly string _validationKey;
        private readonly string _trialLicenseCode;

        public License(string validationKey, string trialLicenseCode)
        {
            _validationKey = validationKey;
            _trialLicenseCode = trialLicenseCode ?? string.Empty;
            StatusText = "No license key.";
        }

        public bool IsValid { get; private set; }

        /// <summary>
        /// The licensee.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// True, when the licence code of the key equals the trial licence code.
        /// </summary>
        public bool IsTrial { get; private set; }

        /// <summary>
        /// Why the licence is valid or not, readable for a user.
        /// </summary>
        public string StatusText { get; private set; }

        /// <summary>
        /// The expiry date of the key; null for no expiry.
        /// </summary>
        protected DateTime? Expires { get; private set; }

        protected string LicenseCode { get; private set; }

        protected IList<string> Features { get; private set; } = new List<string>();

        /// <summary>
        /// The number of documents the key allows; 0 for no limit.
        /// </summary>
        protected int DocumentLimit { get; private set; }

        /// <summary>
        /// Verifies the key and takes its values when it is valid.
        /// </summary>
        /// <returns>True, if the key is valid.</returns>
        public virtual bool Activate(string key)
        {
            IsValid = false;
            IsTrial = false;
            Name = null;
            Expires = null;
            LicenseCode = null;
            Features = new List<string>();
            DocumentLimit = 0;

            if (string.IsNullOrWhiteSpace(key))
            {
                StatusText = "No license key.";
                return false;
            }

            Dictionary<string, string> values;
            DateTime? expires = null;
            int limit = 0;
            try
            {
                var parts = key.Trim().Split('.');
                if (parts.Length != 2)
                    throw new FormatException();
                var payload = Convert.FromBase64String(parts[0]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(_validationKey);
                    if (!rsa.VerifyData(payload, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(parts[1])))
                        throw new FormatException();
                }
                values = Encoding.UTF8.GetString(payload)
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { '=' }, 2))
                    .Where(pair => pair.Length == 2)
                    .ToDictionary(pair => pair[0].Trim(), pair => pair[1].Trim());
                if (!values.ContainsKey("Name") || string.IsNullOrWhiteSpace(values["Name"]))
                    throw new FormatException();
                if (values.TryGetValue("Expires", out var expiry) && expiry.Length > 0)
                    expires = DateTime.ParseExact(expiry, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (values.TryGetValue("MaxDocuments", out var max) && max.Length > 0)
                    limit = int.Parse(max, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                StatusText = "Invalid license key.";
                return false;
            }

            if (expires.HasValue && expires.Value.Date < DateTime.Today)
            {
                StatusText = "License expired on " + expires.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".";
                return false;
            }

            Name = values["Name"];
            Expires = expires;
            DocumentLimit = limit;
            LicenseCode = values.TryGetValue("Code", out var code) ? code : string.Empty;
            Features = values.TryGetValue("Features", out var features)
                ? features.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToList()
                : new List<string>();
            IsTrial = _trialLicenseCode.Length > 0 && LicenseCode == _trialLicenseCode;
            IsValid = true;
            StatusText = "Licensed to " + Name + (expires.HasValue
                ? " until " + expires.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "."
                : " without expiry.");
            return true;
        }

        /// <summary>
        /// True, if the valid key licenses the feature.
        /// </summary>
        protected bool HasFeature(string feature)
        {
            return IsValid && Features.Contains(feature, StringComparer.OrdinalIgnoreCase);
        }
    }
}
