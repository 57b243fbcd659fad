/*
 * End-to-end export tests. Each test writes a configuration file through SettingsProvider and runs
 * ConfigurationProcessor against the folder built by DocuwareServer. It then checks the files in a
 * unique target folder, the rewritten server.xml and the log messages a log4net MemoryAppender
 * captures. The constructor activates a licence with every feature. Program.License is static, so
 * a test that calls License("") changes the checks for the exports that follow it. Log pops all
 * events, so each Export returns only the messages written since the previous call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using log4net.Appender;
using log4net.Config;
using Telmevio.Common;
using Telmevio.Configuration;
using Telmevio.DocuwareExporter;
using Telmevio.DocuwareExporter.Configuration;
using Telmevio.DocuwareExporterPlatform;
using Xunit;

namespace Telmevio.Tests
{
    /// <summary>
    /// Exports as Program runs them: a configuration file, ConfigurationProcessor and a licence
    /// that the test activates with its own key.
    /// </summary>
    public class ExportTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so every test gets a fresh server folder and
        /// target path.
        /// </summary>
        private readonly DocuwareServer _server = new DocuwareServer();
        private readonly string _target = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
        private readonly MemoryAppender _log = new MemoryAppender();

        public ExportTests()
        {
            FileSystem.ApplicationName = "DocuwareExporter";
            // The appender is attached to the log repository of Program's assembly, which lets the
            // exporter's messages reach it.
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(typeof(Program).Assembly), _log);
            License("Stamps,Tiff,Zip,SearchCriteria");
        }

        private static void License(string features)
        {
            Program.License = new DocxporterLicense(LicenseKeys.ValidationKey, FileSystem.GetUniqueTemporaryDirectory(true));
            Program.License.Activate(LicenseKeys.Key(features));
        }

        private string Log => string.Join("\n", _log.PopAllEvents().Select(e => e.RenderedMessage));

        private string Configure(Action<ConfigurationProfile> setup)
        {
            var file = Path.Combine(FileSystem.GetUniqueTemporaryDirectory(true), "export.xml");
            FileSystem.ProtectedTemporaryFiles.Add(file);
            SettingsProvider.CreateEmptyConfigurationFile(file);
            // Baseline profile: it connects to the server folder and cabinet, and its STATUS=new
            // filter matches all five documents. Files are named by document id. Each test's setup
            // then overrides fields before the file is saved.
            var profile = new ConfigurationProfile(new SettingsProvider(file).Configurations.Values.First())
            {
                DWServiceUrl = _server.Url, DWUser = "admin", DWPassword = Crypt.QuickEncrypt("secret"), DWOrganization = "Example Org",
                DWArchivGuid = DocuwareServer.Cabinet, ExportPath = _target, FileName = "{DWDOCID}",
                DWArchivFilter = new List<FieldMapping> { new FieldMapping { Name = "STATUS", Value = "new" } }
            };
            setup(profile);
            profile.SaveConfiguration();
            return file;
        }

        private string Export(Action<ConfigurationProfile> setup, ExecutionOptions options = null)
        {
            // Null options become default ExecutionOptions.
            new ConfigurationProcessor(Configure(setup)).ProcessConfiguration(options ?? new ExecutionOptions());
            return Log;
        }

        private string[] Files(string folder = "")
        {
            var path = Path.Combine(_target, folder);
            // A missing folder gives an empty array instead of throwing, and names are sorted so
            // assertions can compare arrays.
            return Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
        }

        [Fact]
        public void ExportsOriginalFilesWithPlaceholdersAndVariables()
        {
            Export(p =>
            {
                // "{DOCDATE:yyyyMMdd}" formats the date field. Document 2 has two files, so its
                // names get "_1" and "_2" suffixes. The export path placeholders create a NAME
                // then DWSTOREUSER folder level.
                p.FileName = "{NAME}_{DOCDATE:yyyyMMdd}_{DWDOCID}";
                p.GroupPath = "{NAME}";
                p.ExportPath = Path.Combine(_target, "{NAME}", "{DWSTOREUSER}");
            });
            Assert.Equal(new[] { "Miller_20240301_1.pdf", "Miller_20240303_3.txt", "Miller_20240305_5.pdf" }, Files(Path.Combine("Miller", "anna")));
            Assert.Equal(new[] { "Smith_20240302_2_1.pdf", "Smith_20240302_2_2.pdf", "Smith_20240304_4.pdf" }, Files(Path.Combine("Smith", "anna")));
        }

        [Fact]
        public void CommandLineOptionsOverrideTheConfiguration()
        {
            // The random cabinet Guid and the STATUS=set update are overridden by the options. The
            // query selects only documents 2 and 4, and these two get "done" in server.xml.
            var log = Export(p =>
            {
                p.DWArchivGuid = Guid.NewGuid();
                p.DWArchivUpdateIndex = new List<FieldMapping> { new FieldMapping { Name = "STATUS", Value = "set" } };
            }, new ExecutionOptions
            {
                Query = "NAME=Smith#STATUS=none", UpdateData = "STATUS=done",
                FileCabinet = DocuwareServer.Cabinet.ToString(), SearchDialog = DocuwareServer.Dialog.ToString()
            });
            Assert.Equal(new[] { "2_1.pdf", "2_2.pdf", "4.pdf" }, Files());
            Assert.Equal(2, XElement.Load(Path.Combine(_server.Folder, "server.xml")).Descendants("Value").Count(v => v.Value == "done"));
            Assert.Contains("Use 'Classic-search' to retrieve documents.", log);

            // Files of the first run stay in the target, so the listing is the union of both runs.
            // The "done" count rising from 2 to 5 shows documents 1, 3 and 5 were updated by this
            // run.
            log = Export(p => { }, new ExecutionOptions { UpdateData = "STATUS=done" });
            Assert.Contains("Use 'Classic-search' to retrieve documents.", log);
            Assert.Equal(new[] { "1.pdf", "2_1.pdf", "2_2.pdf", "3.txt", "4.pdf", "5.pdf" }, Files());
            Assert.Equal(5, XElement.Load(Path.Combine(_server.Folder, "server.xml")).Descendants("Value").Count(v => v.Value == "done"));

            // A query criterion without '=' is refused with the invalid-parameters message.
            Assert.Contains("Invalid parameters passed from command line.", Export(p => { }, new ExecutionOptions { Query = "NAME" }));
        }

        [Theory]
        [InlineData(ExportMode.Disabled, ExportCoverage.All, new string[0])]
        [InlineData(ExportMode.OriginalFormatZipped, ExportCoverage.All, new[] { "1.zip", "2.zip", "3.zip", "4.zip", "5.zip" })]
        [InlineData(ExportMode.Pdf, ExportCoverage.FirstSection, new[] { "1.pdf", "2.pdf", "4.pdf", "5.pdf" })]
        [InlineData(ExportMode.PdfWithAnnotations, ExportCoverage.LastSection, new[] { "1.pdf", "2.pdf", "4.pdf", "5.pdf" })]
        [InlineData(ExportMode.Tiff, ExportCoverage.All, new[] { "1.tif", "2.tif", "4.tif", "5.tif" })]
        [InlineData(ExportMode.TiffWithAnnotations, ExportCoverage.SectionIndex, new[] { "1.tif", "2.tif", "4.tif", "5.tif" })]
        public void ExportsEachModeIntoAFolderAndGoesOnAfterAFailedDocument(ExportMode mode, ExportCoverage coverage, string[] files)
        {
            // Document 3 is plain text. For modes ordered at or after Pdf it fails and is logged,
            // and the export still goes on to documents 4 and 5. Zipping keeps it, giving five
            // archives.
            var log = Export(p => { p.ExportMode = mode; p.ExportCoverage = coverage; p.SectionIndex = 1; p.TiffResolution = 50; });
            Assert.Equal(files, Files());
            if (mode >= ExportMode.Pdf)
                Assert.Contains("Error exporting document 3.", log);
            // Document 2's two PDFs have 2 pages each, so the TIFF holds 4 frames. With
            // LastSection, the annotated PDF holds only the 2 pages of the second section.
            if (mode == ExportMode.Tiff)
                using (var tiff = System.Drawing.Image.FromFile(Path.Combine(_target, "2.tif")))
                    Assert.Equal(4, tiff.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page));
            if (mode == ExportMode.PdfWithAnnotations)
                Assert.Equal(2, PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(_target, "2.pdf"), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void SqlSearchExportsTheDocumentsOfTheQuery()
        {
            // The server process is killed in finally even when an assertion fails. The query
            // returns ids 2 and 4, and a query with no rows gives an empty search result.
            using (var sqlServer = SqlServerTests.Start(out var connectionString))
            {
                try
                {
                    Export(p => { p.SearchMode = SearchMode.SqlSearch; p.SqlConnectionString = connectionString; p.SqlSearchQuery = "SELECT DWDOCID FROM Docs WHERE NAME = 'Smith'"; });
                    Assert.Equal(new[] { "2_1.pdf", "2_2.pdf", "4.pdf" }, Files());
                    Assert.Empty(new SqlSearch(new ConfigurationProfile(new SettingsProvider(Configure(p => p.SqlConnectionString = connectionString)).Configurations.Values.First())
                    { SqlSearchQuery = "SELECT DWDOCID FROM Docs WHERE 1 = 0" }).Search());
                }
                finally
                {
                    sqlServer.Kill();
                }
            }
        }

        [Fact]
        public void ZipAndMergedPdfTargetsCollectEachGroup()
        {
            // Documents are grouped by NAME into "<NAME>-set.zip", with one CSV index file per
            // document.
            Action<ConfigurationProfile> zipTarget = p =>
            {
                p.ExportTarget = "ZipFile"; p.GroupPath = "{NAME}"; p.GroupFileNamePattern = "{NAME}-set";
                p.IndexFileMode = IndexFileMode.Document; p.IndexFileNamePattern = "{DWDOCID}.csv"; p.IndexFileRepetitionTemplate = "{DWDOCID};{NAME}";
            };
            Export(zipTarget);
            Assert.Equal(new[] { "1.csv", "2.csv", "3.csv", "4.csv", "5.csv", "Miller-set.zip", "Smith-set.zip" }, Files());
            // The repetition template has no line break, so the file holds exactly the id and NAME
            // joined by ';'.
            Assert.Equal("4;Smith", File.ReadAllText(Path.Combine(_target, "4.csv")));
            File.Delete(Path.Combine(_target, "Smith-set.zip"));
            // After one group archive is deleted, a second run rebuilds it without an export
            // error. It then holds document 2's two sections and document 4's file.
            Assert.DoesNotContain("Export error", Export(zipTarget));
            using (var zip = ZipFile.OpenRead(Path.Combine(_target, "Smith-set.zip")))
                Assert.Equal(new[] { "2_1.pdf", "2_2.pdf", "4.pdf" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));

            Directory.Delete(_target, true);
            // Each NAME group becomes one merged PDF. The even group gets 2+2 pages from document
            // 2's sections and 4 pages from document 4, which is 8.
            Export(p => { p.ExportTarget = "MergedPdf"; p.ExportMode = ExportMode.OriginalFormat; p.GroupPath = "{NAME}"; p.GroupFileNamePattern = "{NAME}"; });
            Assert.Equal(new[] { "Miller.pdf", "Smith.pdf" }, Files());
            Assert.Equal(4 + 4, PdfSharp.Pdf.IO.PdfReader.Open(Path.Combine(_target, "Smith.pdf"), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void LegacyIndexFilesPerDocumentAndPerResultSet()
        {
            // The document template is written once as a header and the repetition template once
            // per document. "{[crlf]}" becomes "\r\n", and further down "{[tab]}" and "{[lf]}"
            // become tab and "\n".
            Export(p =>
            {
                p.ExportMode = ExportMode.Disabled;
                p.IndexFileMode = IndexFileMode.Document;
                p.IndexFileNamePattern = "{DWDOCID}.csv";
                p.IndexFileDocumentTemplate = "ID;NAME{[crlf]}";
                p.IndexFileRepetitionTemplate = "{DWDOCID};{NAME};{DWSTOREUSER}{[crlf]}";
            });
            Assert.Equal("ID;NAME\r\n2;Smith;anna\r\n", File.ReadAllText(Path.Combine(_target, "2.csv")));

            // In result-set mode one file collects all documents, in id order, under a single
            // header.
            Export(p =>
            {
                p.ExportMode = ExportMode.Disabled;
                p.IndexFileMode = IndexFileMode.ResultSet;
                p.IndexFileNamePattern = "all.csv";
                p.IndexFileEncoding = "iso-8859-1";
                p.IndexFileDocumentTemplate = "ID{[tab]}NAME{[lf]}";
                p.IndexFileRepetitionTemplate = "{DWDOCID}{[tab]}{NAME}{[lf]}";
            });
            Assert.Equal("ID\tNAME\n1\tMiller\n2\tSmith\n3\tMiller\n4\tSmith\n5\tMiller\n", File.ReadAllText(Path.Combine(_target, "all.csv")));
        }

        [Fact]
        public void ScribanIndexFileFromATemplate()
        {
            // With TemplateFile set, the index file is rendered from this Scriban template. The
            // filter value is itself a Scriban expression, evaluated to the even NAME.
            var template = Path.Combine(FileSystem.GetUniqueTemporaryDirectory(true), "index.sbn");
            File.WriteAllText(template, "{{ DWDOCID }};{{ NAME | string.upcase }};{{ AMOUNT }}\n");
            FileSystem.ProtectedTemporaryFiles.Add(template);
            Export(p =>
            {
                p.ExportMode = ExportMode.Disabled;
                p.IndexFileMode = IndexFileMode.ResultSet;
                p.IndexFileNamePattern = "index.txt";
                p.TemplateFile = template;
                p.DWArchivFilter = new List<FieldMapping> { new FieldMapping { Name = "NAME", Value = "{{ 'Smi' + 'th' }}" } };
            });
            // AMOUNT is rendered in the current culture, so the expected text is built with
            // decimal formatting too.
            var amount = (20.5m).ToString();
            Assert.Equal("2;SMITH;" + amount + "\n4;SMITH;" + (40.5m) + "\n", File.ReadAllText(Path.Combine(_target, "index.txt")));
        }

        [Fact]
        public void StampsBeforeAndAfterExportAndIndexUpdate()
        {
            // Runs once stamping before and once after export. The NAME filter matches documents 2
            // and 4, so two runs place 4 stamps. "$DATE" writes today's date into STATUS, which is
            // parsed invariantly.
            foreach (var before in new[] { true, false })
            {
                var log = Export(p =>
                {
                    p.DWArchivFilter = new List<FieldMapping> { new FieldMapping { Name = "NAME", Value = "Smith" } };
                    p.DWArchivUpdateIndex = new List<FieldMapping> { new FieldMapping { Name = "STATUS", Value = "$DATE" } };
                    p.EnableStamps = true; p.StampBeforeExport = before; p.DWStampName = "Exported"; p.StampPosX = 5; p.StampPosY = 7;
                });
                Assert.Contains(before ? "Add stamp to document before export" : "Add stamp to document after export", log);
                Assert.Contains("Use 'NextRelation-Search' to retrieve documents.", log);
            }
            var server = XElement.Load(Path.Combine(_server.Folder, "server.xml"));
            Assert.Equal(4, server.Descendants("PlacedStamp").Count());
            var status = server.Descendants("Document").Where(d => (string)d.Attribute("Id") == "2").Elements("Value").Single(v => (string)v.Attribute("Field") == "STATUS").Value;
            Assert.Equal(DateTime.Today, DateTime.Parse(status, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void LicenceFeaturesAreRefusedWhenNotLicensed()
        {
            // With no features licensed, stamps, TIFF and ZIP exports are refused with their
            // messages. The Scriban-style filter then exports no file at all.
            License("");
            Assert.Contains("does not include adding stamps", Export(p => p.EnableStamps = true));
            Assert.Contains("does not include converting exported documents to TIFF", Export(p => p.ExportMode = ExportMode.Tiff));
            Assert.Contains("does not include the export of documents to a ZIP file", Export(p => p.ExportTarget = "ZipFile"));
            Export(p => p.DWArchivFilter = new List<FieldMapping> { new FieldMapping { Name = "NAME", Value = "{{ 'Smith' }}" } });
            Assert.Empty(Files());
        }

        [Fact]
        public void MigratesAnOldConfigFile()
        {
            // Writes an old-style settings file into the Migration subfolder of the common
            // application data folder. Migration creates "<name>.xml" one level up, with the list
            // setting split into name and value. It also leaves a ".done" copy of the old file. A
            // second call returns false, and the finally block removes both results.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter");
            var name = "migrated-" + Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(folder, "Migration"));
            var old = Path.Combine(folder, "Migration", name + ".config");
            File.WriteAllText(old, "<configuration><applicationSettings><Telmevio.DocuwareExporter.Properties.Settings>" +
                "<setting name=\"DWUser\" serializeAs=\"String\"><value>admin</value></setting>" +
                "<setting name=\"ExportMode\" serializeAs=\"String\"><value>Tiff</value></setting>" +
                "<setting name=\"DWArchivFilter\" serializeAs=\"Xml\"><value><ArrayOfString><string>NAME=Smith</string></ArrayOfString></value></setting>" +
                "</Telmevio.DocuwareExporter.Properties.Settings></applicationSettings></configuration>");
            try
            {
                Assert.True(ConfigurationProcessor.MigrateConfiguration());
                var profile = new ConfigurationProfile(new SettingsProvider(Path.Combine(folder, name + ".xml")).Configurations.Values.First());
                Assert.Equal("admin", profile.DWUser);
                Assert.Equal(ExportMode.Tiff, profile.ExportMode);
                Assert.Equal("NAME=Smith", profile.DWArchivFilter.Select(f => f.Name + "=" + f.Value).Single());
                Assert.True(File.Exists(old + ".done"));
                Assert.False(ConfigurationProcessor.MigrateConfiguration());
            }
            finally
            {
                File.Delete(old + ".done");
                File.Delete(Path.Combine(folder, name + ".xml"));
            }
        }

        [Fact]
        public void EstimatorText()
        {
            // 20 of 100 items took 10 minutes, so the 80 left at half a minute each take 40. The
            // readable form gives 1.5 days as total hours "36:00 hours" and 125 seconds as "2:05
            // minutes". 900 ms rounds down to "0 seconds", and zero items processed throws.
            Assert.Equal(TimeSpan.FromMinutes(40), CompletionTimeEstimator.EstimateCompletionTime(TimeSpan.FromMinutes(10), 20, 100));
            Assert.Equal("36:00 hours", TimeSpan.FromDays(1.5).ToReadableString());
            Assert.Equal("2:05 minutes", TimeSpan.FromSeconds(125).ToReadableString());
            Assert.Equal("0 seconds", TimeSpan.FromMilliseconds(900).ToReadableString());
            Assert.Throws<ArgumentException>(() => CompletionTimeEstimator.EstimateCompletionTime(TimeSpan.Zero, 0, 1));
        }
    }
}
