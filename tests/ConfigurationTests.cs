/*
 * Exercises the XML settings provider: creating and validating a file, general and global values
 * with optional encryption, value lists, one setting of each typed kind, managing whole
 * configurations, and the attribute-driven ClientConfigurationBase. Every test writes a fresh file
 * through NewFile and changes it through a provider. It then opens a new SettingsProvider on the
 * same path, so the assertions check what reached the file rather than in-memory state. The static
 * constructor sets FileSystem.ApplicationName before any test in the class runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Telmevio.Common;
using Telmevio.Configuration;
using Telmevio.Configuration.SettingTypes;
using Telmevio.Docuware;
using Xunit;

namespace Telmevio.Tests
{
    public class ConfigurationTests
    {
        public class Mapping
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// A decimal is used so the list can be read back under a culture whose decimal separator
        /// is a comma.
        /// </summary>
        public class Rate
        {
            public decimal Value { get; set; }
        }

        public class Profile : ClientConfigurationBase
        {
            public Profile(Telmevio.Configuration.Configuration configuration)
            {
                // The configuration is assigned before InitializeGeneralConfiguration loads the
                // properties. Because of this, a Profile built on a saved configuration starts
                // with the saved values, which the last test relies on.
                BaseConfiguration = configuration;
                InitializeGeneralConfiguration(this);
            }

            /// <summary>
            /// The string default is converted to the int property, giving 7 on a fresh file.
            /// </summary>
            [ConfigurationProperty(DefaultValue = "7")]
            public int Count { get; set; }

            /// <summary>
            /// This value is stored under the key "Server" rather than under the property name.
            /// </summary>
            [ConfigurationProperty(SettingsName = "Server", DefaultValue = "")]
            public string ServerUrl { get; set; }

            /// <summary>
            /// This value is stored as a global value, so it is read back through the provider
            /// rather than the configuration.
            /// </summary>
            [ConfigurationProperty(IsGlobal = true, DefaultValue = "Monday")]
            public DayOfWeek Day { get; set; }

            [ConfigurationProperty(IsEncrypted = true, DefaultValue = "")]
            public string Secret { get; set; }

            /// <summary>
            /// This property is never written to the file, so every new Profile gets the default
            /// "x".
            /// </summary>
            [ConfigurationProperty(CreateConfigurationEntry = false, DefaultValue = "x")]
            public string Internal { get; set; }
        }

        static ConfigurationTests()
        {
            FileSystem.ApplicationName = "TelmevioTests";
        }

        /// <summary>
        /// Creates an empty settings file in its own unique temporary directory and returns its
        /// path. With the default empty name, the single configuration comes back keyed "config",
        /// as the first test shows.
        /// </summary>
        private static string NewFile(string name = "")
        {
            var file = Path.Combine(FileSystem.GetUniqueTemporaryDirectory(true), "config.xml");
            SettingsProvider.CreateEmptyConfigurationFile(file, name);
            return file;
        }

        [Fact]
        public void EmptyFileLoadsAndAnotherProductsFileIsRefused()
        {
            var provider = new SettingsProvider(NewFile());
            Assert.Equal(new[] { "config" }, provider.Configurations.Keys);
            Assert.Equal(1, provider.Version);

            var other = NewFile();
            var xml = XElement.Load(other);
            // Only the product attribute changes, and that alone makes validation return false and
            // the constructor throw InvalidOperationException.
            xml.Element("Configurations").SetAttributeValue("product", "Another product");
            xml.Save(other);
            Assert.False(SettingsProvider.ValidateSettingsFile(other));
            Assert.Throws<InvalidOperationException>(() => new SettingsProvider(other));
        }

        [Fact]
        public void GeneralAndGlobalValuesAreStoredWithAndWithoutEncryption()
        {
            var file = NewFile("main");
            var provider = new SettingsProvider(file);
            var configuration = provider.Configurations["main"];
            configuration.SetGeneralValue("Plain", "a");
            configuration.SetGeneralValue("Hidden", "secret", true);
            configuration.SetGlobalValue("Global", "g", true);
            // "Removed" is stored once and then removed, while "Unsaved" is added and removed
            // between the two stores. After the second store neither exists, so the given default
            // comes back.
            configuration.SetGlobalValue("Removed", "r");
            provider.StoreConfigurations();
            configuration.RemoveGlobalValue("Removed");
            configuration.SetGlobalValue("Unsaved", "u");
            configuration.RemoveGlobalValue("Unsaved");
            provider.StoreConfigurations();

            var reloaded = new SettingsProvider(file).Configurations["main"];
            Assert.Equal("a", reloaded.GetGeneralValue("Plain"));
            // Without the decrypt flag the stored ciphertext is returned; passing true decrypts
            // it.
            Assert.NotEqual("secret", reloaded.GetGeneralValue("Hidden"));
            Assert.Equal("secret", reloaded.GetGeneralValue("Hidden", null, true));
            Assert.Equal("g", reloaded.GetGlobalValue("Global", null, true));
            Assert.Equal("default", reloaded.GetGlobalValue("Removed", "default"));
            // A missing general value throws, unlike a missing global value, which returns the
            // given default.
            Assert.Throws<ArgumentOutOfRangeException>(() => reloaded.GetGeneralValue("Missing"));
            Assert.Equal("a", SettingsProvider.QuickGetSetting<string>(file, "Plain", "main"));
            // QuickGetSetting opens the file on its own. Without a configuration name it still
            // finds the value in the file's only configuration, and an unknown configuration name
            // gives null.
            Assert.Equal("a", SettingsProvider.QuickGetSetting<string>(file, "Plain"));
            Assert.NotNull(SettingsProvider.QuickGetSetting<string>(file, "Global", fromGlobals: true));
            Assert.Null(SettingsProvider.QuickGetSetting<string>(file, "Plain", "nope"));

            // With the flag set, encrypted values are stored empty; RemoveEncryptedValues resets it.
            SettingsProvider.RemoveEncryptedSettingValues = true;
            // A fresh provider later reads this value back as empty, which shows that
            // RemoveEncryptedValues also writes the file.
            reloaded.SetGeneralValue("Hidden", "secret", true);
            reloaded.SettingsProvider.RemoveEncryptedValues();
            Assert.False(SettingsProvider.RemoveEncryptedSettingValues);
            Assert.Equal("", new SettingsProvider(file).Configurations["main"].GetGeneralValue("Hidden"));
        }

        [Fact]
        public void ValueListsOfStringPropertiesRoundTrip()
        {
            var file = NewFile("main");
            var provider = new SettingsProvider(file);
            var list = new List<Mapping> { new Mapping { Name = "A", Value = "1" }, new Mapping { Name = "B" } };
            // The same list is stored once inside the configuration and once at provider level
            // under another name, and both read back alike.
            provider.Configurations["main"].SetValueList("Local", list);
            provider.SetValueList("Shared", list);
            provider.Configurations["main"].SetValueList("Rates", new List<Rate> { new Rate { Value = 1.5m } });
            provider.StoreConfigurations();

            var reloaded = new SettingsProvider(file);
            foreach (var read in new[] { reloaded.Configurations["main"].GetValueList<Mapping>("Local"), reloaded.GetValueList<Mapping>("Shared") })
            {
                Assert.Equal(new[] { "A=1", "B=" }, read.Select(m => m.Name + "=" + m.Value));
            }
            // An unknown list name yields null, not an empty list.
            Assert.Null(reloaded.GetValueList<Mapping>("Unknown"));
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Reading under de-DE, where ',' is the decimal separator, still gives 1.5, so the
            // stored decimal does not follow the current culture. The finally block restores the
            // thread culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5m, reloaded.Configurations["main"].GetValueList<Rate>("Rates").Single().Value);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SettingsOfEachTypeAreStoredAndReadBackTheSame()
        {
            var file = NewFile("main");
            var provider = new SettingsProvider(file);
            var configuration = provider.Configurations["main"];
            var cabinet = Guid.NewGuid();
            // One criteria collection feeds both the search setting and the metadata-update
            // setting.
            var criteria = new MetadataCollection();
            criteria.SetValue("NAME", "Smith");
            var values = new Dictionary<string, object>
            {
                { "Simple", "plain text" },
                { "Sql", new SqlType { ConnectionString = "Server=x", DatabaseType = "MsSql", Query = "SELECT 1" } },
                { "DocuwareSearch", new DocuwareSearchType { FileCabinetGuid = cabinet, SearchOperator = "Or", SearchCriteria = criteria } },
                { "DocuwareMetadataUpdate", new DocuwareMetadataUpdateType { FileCabinetGuid = cabinet, MetadataCollection = criteria } },
                { "Annotation", new AnnotationType { Position = "1;2", IsPredefinedPosition = true, Pages = "1", Content = "Paid", ContentType = "Text", Size = "10", MaintainAspectRatio = "True" } },
                { "Barcode", new BarcodeType { CodeType = "Code39", RecognitionRegion = "r", AdministrationRegion = "a", Orientation = "o", MinimumLength = "1", MaximumLength = "9", Prefix = "p", ErrorPrefix = "e", SplitValue = "s", ValueDelimiter = ";", RemoveAtStart = "0", RemoveAtEnd = "0", ValueExtraction = "v", MergeValue = true } },
                { "File", new FileType { SplitValue = "s", ValueDelimiter = ";", RemoveAtStart = "1", RemoveAtEnd = "2", ValueExtraction = "v" } },
                { "Ocr", new OcrType { Language = "de", RecognitionRegion = "r", ValidCharacters = "0-9", FilterRegex = "f", MinimumLength = "1", MaximumLength = "9", StartsWith = "a", EndsWith = "z", RemoveAtStart = "0", RemoveAtEnd = "0", SplitValue = "s", ValueDelimiter = ";", ValueExtraction = "v" } }
            };
            // Each key is the name of a SettingsType value, which the read-back loop compares with
            // setting.Type. All eight share "Group", and the "Void" setting goes into a group of
            // its own.
            foreach (var value in values)
                configuration.SetValue("Group", value.Key, value.Value);
            configuration.SetValue("Void", "Simple", new SimpleType { Value = "VOID" });
            provider.StoreConfigurations();

            var reloaded = new SettingsProvider(file).Configurations["main"];
            Assert.Equal(8, reloaded.Settings["Group"].Count);
            foreach (var value in values)
            {
                var setting = reloaded.GetValue("Group", value.Key);
                Assert.Equal(value.Key, setting.Type.ToString());
                // Simple values are compared directly. Complex ones are compared through their XML
                // joined into one string, because the reload creates new instances.
                if (setting.Type == SettingsType.Simple)
                    Assert.Equal("plain text", ((SimpleType)setting.Value).Value);
                else
                    Assert.Equal(string.Concat(((IComplexSetting)value.Value).GetXml()), string.Concat(setting.GetXml()));
            }
            Assert.Equal("VOID", ((SimpleType)reloaded.GetValue("Void", "Simple").Value).Value);
            Assert.Equal("Smith", ((DocuwareSearchType)reloaded.GetValue("Group", "DocuwareSearch").Value).SearchCriteria["NAME"].FieldValue);
            // A key missing from an existing group throws ArgumentException.
            Assert.Throws<ArgumentException>(() => reloaded.GetValue("Group", "Missing"));
        }

        [Fact]
        public void ConfigurationsAreCreatedCopiedRenamedMovedAndDeleted()
        {
            var file = NewFile("first");
            var provider = new SettingsProvider(file);
            // CreateConfiguration adds "second" under the category "Export", and
            // StoreConfiguration writes only that configuration.
            provider.CreateConfiguration("second", "Export");
            provider.StoreConfiguration("second");
            provider.CopyConfiguration("first", "copy");
            // LinkedToConfigurationCategory marks this value as the name of an "Export"
            // configuration, which lets the rename below rewrite it.
            provider.Configurations["first"].SetGeneralValue("Linked", "second",  false, new ConfigurationPropertyAttribute { LinkedToConfigurationCategory = "Export" });
            provider.StoreConfigurations();
            // Reads the names from a new provider on every call. Rename, move and delete show up
            // without a StoreConfigurations call, so each of them writes the file.
            Func<IEnumerable<string>> names = () => new SettingsProvider(file).Configurations.Keys;
            Assert.Equal(new[] { "first", "second", "copy" }, names());

            provider.RenameConfiguration("copy", "renamed");
            Assert.Equal(new[] { "first", "second", "renamed" }, names());
            // With a category and true, renaming "second" to "moved" also rewrites linked values,
            // so "Linked" in "first" now reads "moved".
            provider.RenameConfiguration("second", "moved", "Export", true);
            Assert.Equal("moved", SettingsProvider.QuickGetSetting<string>(file, "Linked", "first"));

            // An empty target moves the configuration to the front. A named target places it right
            // after that configuration.
            provider.MoveConfiguration("renamed", "");
            Assert.Equal(new[] { "renamed", "first", "moved" }, names());
            provider.MoveConfiguration("renamed", "first");
            Assert.Equal(new[] { "first", "renamed", "moved" }, names());
            // An unknown target, or the configuration itself as target, leaves the order
            // unchanged.
            provider.MoveConfiguration("renamed", "unknown");
            provider.MoveConfiguration("renamed", "renamed");
            provider.StoreConfigurations();
            Assert.Equal(new[] { "first", "renamed", "moved" }, names());
            provider.DeleteConfiguration("renamed");
            Assert.Equal(new[] { "first", "moved" }, names());
        }

        [Fact]
        public void ClientConfigurationLoadsAndSavesItsProperties()
        {
            var file = NewFile("main");
            // A fresh file holds no values, so the Profile gets the attribute defaults.
            var profile = new Profile(new SettingsProvider(file).Configurations["main"]);
            Assert.Equal(7, profile.Count);
            Assert.Equal(DayOfWeek.Monday, profile.Day);

            profile.Count = 3;
            profile.ServerUrl = "http://dw";
            profile.Day = DayOfWeek.Friday;
            profile.Secret = "pw";
            profile.Internal = "not stored";
            profile.SaveGeneralConfiguration(profile);

            var provider = new SettingsProvider(file);
            var configuration = provider.Configurations["main"];
            Assert.Equal("http://dw", configuration.GetGeneralValue("Server"));
            // Secret is stored encrypted and Internal gets no entry, so reading Internal throws.
            Assert.NotEqual("pw", configuration.GetGeneralValue("Secret"));
            Assert.Equal("Friday", provider.GetGlobalValue("Day"));
            Assert.Throws<ArgumentOutOfRangeException>(() => configuration.GetGeneralValue("Internal"));

            // A new Profile on the same configuration decrypts Secret, reads Day from the globals
            // and falls back to "x" for Internal.
            var reloaded = new Profile(configuration);
            Assert.Equal(3, reloaded.Count);
            Assert.Equal("pw", reloaded.Secret);
            Assert.Equal(DayOfWeek.Friday, reloaded.Day);
            Assert.Equal("x", reloaded.Internal);
            // The listing masks encrypted values and prefixes global ones with [GLOBAL].
            var listing = reloaded.GetConfigurationProperties(reloaded);
            Assert.Contains("Secret: **(Encrypted value)", listing);
            Assert.Contains("[GLOBAL] Day: Friday", listing);
        }
    }
}
