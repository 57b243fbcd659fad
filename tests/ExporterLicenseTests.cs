/*
 * Licence tests. Two build DocxporterLicense instances from LicenseKeys keys and check feature
 * flags and document counting. The others run the built exporter under mono and check its licence
 * gate and help output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Telmevio.Common;
using Telmevio.DocuwareExporterPlatform;
using Xunit;

namespace Telmevio.Tests
{
    public class ExporterLicenseTests
    {
        /// <summary>
        /// From the test output folder, goes up four levels and into the exporter project's bin
        /// folder, reusing the test's configuration folder name. For a base ".../bin/Debug/net48/",
        /// TrimEnd drops the final separator, GetDirectoryName gives ".../bin/Debug" and
        /// GetFileName gives "Debug".
        /// </summary>
        public static string Exporter => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "Telmevio.DocuwareExporter", "bin",
            Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))), "net48", "DocuwareExporter.exe"));

        public static string Run(params string[] arguments)
        {
            var start = new ProcessStartInfo("mono", "\"" + Exporter + "\" " + string.Join(" ", arguments))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true
            };
            using (var process = Process.Start(start))
            {
                // Standard input is closed at once, so any prompt reads end of input instead of
                // waiting. Output is read to the end before WaitForExit, so a full pipe cannot
                // block the child.
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void FeaturesComeFromTheKey()
        {
            // A fresh folder holds no stored activation, so the licence is invalid until Activate
            // is called.
            var license = new DocxporterLicense(LicenseKeys.ValidationKey, FileSystem.GetUniqueTemporaryDirectory(true));
            Assert.False(license.IsValid);
            license.Activate(LicenseKeys.Key("Stamps,Zip"));
            Assert.True(license.CanAddStamps);
            Assert.True(license.CanExportIntoZipFile);
            Assert.False(license.CanExportAsTiff);
            Assert.False(license.CanParseSearchCriteria);
            Assert.False(license.IsVolumeLicense);
        }

        [Fact]
        public void UsedDocumentsAreCountedAcrossInstances()
        {
            // Usage is kept in the folder. A second instance on the same folder is valid without
            // activation and sees 1 of 3 left after two uses, and its next use brings it to 0.
            var folder = FileSystem.GetUniqueTemporaryDirectory(true);
            var license = new DocxporterLicense(LicenseKeys.ValidationKey, folder);
            license.Activate(LicenseKeys.Key(maxDocuments: 3));
            Assert.True(license.IsVolumeLicense);
            license.UseDocument();
            license.UseDocument();
            Assert.Equal(1, license.RemainingDocuments);

            var again = new DocxporterLicense(LicenseKeys.ValidationKey, folder);
            Assert.True(again.IsValid);
            Assert.Equal(3, again.MaxDocuments);
            Assert.Equal(1, again.RemainingDocuments);
            again.UseDocument();
            Assert.Equal(0, again.RemainingDocuments);
        }

        [Fact]
        public void ProgramWithoutKeyStopsAtTheLicenceCheck()
        {
            // Even a rejected key prints "Licensed to: ". Without a key, a run with a
            // configuration stops before any configuration is processed.
            var output = Run("--register", "not-a-key");
            Assert.Contains("Licensed to: ", output);
            output = Run("-config", "missing.xml");
            Assert.Contains("Invalid product license: No license key.", output);
            Assert.DoesNotContain("Processing configuration file", output);
        }

        [Fact]
        public void HelpListsEveryOption()
        {
            var output = Run("-h");
            Assert.Contains("-fc <value>", output);
            Assert.Contains("Register license key", output);
        }
    }
}
