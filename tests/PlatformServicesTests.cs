/*
 * Drives PlatformServicesProxy against a DocuwareServer object, covering login, searches,
 * metadata, exports, stamping and metadata updates. Each test logs in through Login, which sets
 * the server URL, credentials and organisation before SimpleLogin. The expected ids, field values,
 * users and dates are the documents DocuwareServer serves. The stamp test reads server.xml in the
 * server's Folder to see what was stored.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using Telmevio.Common;
using Telmevio.Docuware;
using Telmevio.Docuware.PlatformServices;
using Xunit;

namespace Telmevio.Tests
{
    public class PlatformServicesTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own server
        /// object.
        /// </summary>
        private readonly DocuwareServer _server = new DocuwareServer();

        private PlatformServicesProxy Login(string password = "secret", string licensedOrganisation = "")
        {
            var proxy = new PlatformServicesProxy { DocuwareServer = _server.Url, UserName = "admin", Password = password, Organization = "Example Org" };
            // By default the organisation argument is empty; when it is not, it must match
            // Organization, or the login throws UnauthorizedAccessException.
            proxy.SimpleLogin(licensedOrganisation);
            return proxy;
        }

        [Fact]
        public void LoginIsRefusedOnAWrongPasswordAndForAnotherOrganisation()
        {
            // A wrong password fails as HttpRequestException, not as UnauthorizedAccessException.
            Assert.Throws<HttpRequestException>(() => Login("wrong"));
            Assert.Throws<UnauthorizedAccessException>(() => Login("secret", "Other Org"));
            Login("secret", "Example Org").Logout();
        }

        [Fact]
        public void SearchesWithAndOrAnyAcrossPages()
        {
            var proxy = Login();
            var criteria = proxy.NewMetadataList(DocuwareServer.Cabinet);
            criteria.SetValue("NAME", "Smi*");
            criteria.SetValue("AMOUNT", "50.5");
            // With SearchMode.And a document must match both the wildcard name and the amount
            // 50.5. None does, so the result is empty and LastSearchDocumentCount is 0.
            Assert.Empty(proxy.SearchFileCabinet(DocuwareServer.Cabinet, Guid.Empty, criteria, SearchMode.And, null, false, -1, false, true));
            Assert.Equal(0, proxy.LastSearchDocumentCount);
            // With SearchMode.Any, matching either criterion is enough, giving ids 2, 4 and 5 in
            // that order. This call passes a dialog id instead of Guid.Empty.
            Assert.Equal(new[] { 2, 4, 5 }, proxy.SearchFileCabinet(DocuwareServer.Cabinet, DocuwareServer.Dialog, criteria, SearchMode.Any, null, false, -1, false, true).Select(d => d.DocumentId));
            Assert.Equal(3, proxy.LastSearchDocumentCount);

            var all = proxy.NewMetadataList(DocuwareServer.Cabinet);
            all.SetValue("STATUS", "new");
            // All five documents have STATUS new, and the same ids must come back whether
            // useNextRelation is true or false.
            foreach (var useNextRelation in new[] { true, false })
                Assert.Equal(new[] { 1, 2, 3, 4, 5 }, SearchInPagesOfTwo(proxy, all, useNextRelation));
        }

        /// <summary>
        /// Runs an And search with the given criteria, passes useNextRelation as the last argument
        /// and returns only the document ids.
        /// </summary>
        private static int[] SearchInPagesOfTwo(PlatformServicesProxy proxy, MetadataCollection criteria, bool useNextRelation)
        {
            return proxy.SearchFileCabinet(DocuwareServer.Cabinet, Guid.Empty, criteria, SearchMode.And, null, false, -1, false, useNextRelation)
                .Select(d => d.DocumentId).ToArray();
        }

        [Fact]
        public void DocumentComesWithItsMetadataAndDates()
        {
            // DOCDATE comes back as a short date string in the current culture, and AMOUNT is
            // parsed here in the current culture as well.
            var document = Login().GetDocumentFromFileCabinet(DocuwareServer.Cabinet, 2);
            Assert.Equal("Smith", document.MetadataList["NAME"].FieldValue);
            Assert.Equal(typeof(DateTime), document.MetadataList["DOCDATE"].FieldType);
            Assert.Equal(new DateTime(2024, 3, 2).ToShortDateString(), document.MetadataList["DOCDATE"].FieldValue);
            Assert.Equal(20.5m, decimal.Parse(document.MetadataList["AMOUNT"].FieldValue));
            Assert.Equal("anna", document.StoreUser);
            Assert.Equal(new DateTime(2024, 1, 30, 10, 0, 0), document.StoreDate);
            Assert.Equal("ben", document.ModificationUser);
            Assert.Equal(new DateTime(2024, 2, 1, 9, 30, 0), document.ModificationDate);
        }

        [Fact]
        public void ExportsOriginalFilesZipAndPdf()
        {
            var proxy = Login();
            var document = proxy.GetDocumentFromFileCabinet(DocuwareServer.Cabinet, 2);
            // Only the file names are compared; the folder part of each returned path is not
            // checked.
            var files = proxy.ExportDocumentAsync(document).GetAwaiter().GetResult();
            Assert.Equal(new[] { "2_a.pdf", "2_b.pdf" }, files.Select(f => Path.GetFileName(f)));

            // ExportDocumentZipped returns a file path that ZipFile can open, and the archive
            // holds the same two file names.
            using (var zip = ZipFile.OpenRead(proxy.ExportDocumentZipped(DocuwareServer.Cabinet, 2)))
                Assert.Equal(new[] { "2_a.pdf", "2_b.pdf" }, zip.Entries.Select(e => e.Name));

            // Opens the PDF returned for a given index and counts its pages. Index -1 gives 4
            // pages, while 0 and int.MaxValue each give 2.
            Func<int, int> pages = index => PdfSharp.Pdf.IO.PdfReader.Open(
                proxy.ExportDocumentWithAnnotations(DocuwareServer.Cabinet.ToString(), 2, index, true), PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import).PageCount;
            Assert.Equal(4, pages(-1));
            Assert.Equal(2, pages(0));
            Assert.Equal(2, pages(int.MaxValue));
            // Document 3 cannot be exported with annotations, and the failure surfaces as
            // HttpRequestException.
            Assert.Throws<HttpRequestException>(() => proxy.ExportDocumentWithAnnotations(DocuwareServer.Cabinet.ToString(), 3, -1, false));
            // Clears the temporary locations after all the exports above have been checked.
            FileSystem.CleanupAllTemporaryLocations();
        }

        [Fact]
        public void StampIsPlacedAndUpdateIsWrittenBack()
        {
            var proxy = Login();
            var document = proxy.GetDocumentFromFileCabinet(DocuwareServer.Cabinet, 1);
            proxy.AddStamp(DocuwareServer.Cabinet, 1, "Exported", document.MetadataList, 2, 10, 20);
            // Single() requires exactly one placed stamp in the server's file.
            var placed = XElement.Load(Path.Combine(_server.Folder, "server.xml")).Descendants("PlacedStamp").Single();
            Assert.Equal("Exported", (string)placed.Attribute("Stamp"));
            Assert.Equal("20", (string)placed.Attribute("Y"));
            Assert.Equal("Miller", placed.Elements("Value").First(v => (string)v.Attribute("Field") == "NAME").Value);

            // The list is cleared, so with UpdateMode.Changed only STATUS is sent. The search
            // below checks that NAME kept its value, Miller.
            document.MetadataList.Clear();
            document.MetadataList.SetValue("STATUS", "exported");
            proxy.UpdateDocumentAsync(DocuwareServer.Cabinet, document, UpdateMode.Changed).GetAwaiter().GetResult();
            var criteria = proxy.NewMetadataList(DocuwareServer.Cabinet);
            criteria.SetValue("STATUS", "exported");
            var found = proxy.SearchFileCabinet(DocuwareServer.Cabinet, Guid.Empty, criteria, SearchMode.And, null, false, -1, false, true).Single();
            Assert.Equal(1, found.DocumentId);
            Assert.Equal("Miller", found.MetadataList["NAME"].FieldValue);
        }
    }
}
