using System;
using System.Globalization;
using System.IO;
using Telmevio.Common;
using Telmevio.Licensing;

namespace Telmevio.DocuwareExporterPlatform
{
    /// <summary>
    /// The exporter's licence. The features of its key: Stamps, Tiff, Zip and SearchCriteria; a key
    /// with MaxDocuments is a volume licence. The registered key and the count of used documents
    /// are kept in the program's data folder, so that they last between runs.
    /// </summary>
    public class DocxporterLicense : License
    {
        private const string ExporterValidationKey =
            "<RSAKeyValue><Modulus>r9LLNoFNMkqwjah37iqD3eakH+ARznbWDOD5GNKm2d+9mKsX+N23Rt3pBwXtCVX2jOFFH83MtB4qBBjBz31vwtr4OwEOd0grT/7KZZ0GNxFrZijpC7fJpkJYkMrgrLTLtfIMaoQCzX5Wrvs0j2WEPOCjPBXObEs0y6py2Q0+za3PbmQUCG2d1Qni2DUFHDFvF59P0mdwHy7TxII+wJE8bBKEhGNNv1G2GiYHmJ/4L+BZgGeMdhk0XX4OkUgYWBKdNi9s6salV5AH+dIWNKXZ+zsql9UkVKxjBywvfQg5N751P6P9BrNtTB+fI9bdx8E9vR4YPWSRVypzUm4xzJ4K4w==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private readonly string _dataFolder;
        private string _key;

        public DocxporterLicense()
            : this(ExporterValidationKey, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter"))
        {
        }

        /// <summary>
        /// With another validation key and data folder; for the tests only.
        /// </summary>
        internal DocxporterLicense(string validationKey, string dataFolder) : base(validationKey, string.Empty)
        {
            _dataFolder = dataFolder;
            if (File.Exists(KeyFile))
            {
                _key = File.ReadAllText(KeyFile).Trim();
                base.Activate(_key);
            }
        }

        private string KeyFile => Path.Combine(_dataFolder, "license.key");

        private string CountFile => Path.Combine(_dataFolder, "documents-" + StringHelper.Md5(_key ?? string.Empty) + ".count");

        public bool CanAddStamps => HasFeature("Stamps");

        public bool CanExportAsTiff => HasFeature("Tiff");

        public bool CanExportIntoZipFile => HasFeature("Zip");

        public bool CanParseSearchCriteria => HasFeature("SearchCriteria");

        public bool IsVolumeLicense => IsValid && DocumentLimit > 0;

        public int MaxDocuments => DocumentLimit;

        public int RemainingDocuments => Math.Max(0, DocumentLimit - UsedDocuments);

        private int UsedDocuments => File.Exists(CountFile) ? int.Parse(File.ReadAllText(CountFile), CultureInfo.InvariantCulture) : 0;

        /// <summary>
        /// Activates the key; a valid key is kept for the next runs.
        /// </summary>
        public override bool Activate(string key)
        {
            if (!base.Activate(key))
                return false;
            Directory.CreateDirectory(_dataFolder);
            File.WriteAllText(KeyFile, key.Trim());
            _key = key.Trim();
            return true;
        }

        /// <summary>
        /// Counts one more exported document of a volume licence.
        /// </summary>
        public void UseDocument()
        {
            Directory.CreateDirectory(_dataFolder);
            File.WriteAllText(CountFile, (UsedDocuments + 1).ToString(CultureInfo.InvariantCulture));
        }
    }
}
