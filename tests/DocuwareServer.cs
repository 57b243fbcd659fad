/*
 * Builds a temporary folder with a server.xml that describes one file cabinet, together with the
 * section files its documents point to. The cabinet has four typed fields, one search dialog, one
 * stamp and five documents. Document 2 has two PDF sections, document 3 a single text file and the
 * rest one PDF each. Every PDF gets as many blank pages as its document id. Every file written is
 * added to FileSystem.ProtectedTemporaryFiles.
 */
using System;
using System.IO;
using PdfSharp.Pdf;
using Telmevio.Common;

namespace Telmevio.Tests
{
    /// <summary>
    /// A folder that stands in for a DocuWare server (see the DocuWare stand-in), with one file
    /// cabinet of five documents, in pages of two.
    /// </summary>
    public class DocuwareServer
    {
        /// <summary>
        /// Fixed Guids, so tests can pass the cabinet and dialog as options and compare against
        /// them.
        /// </summary>
        public static readonly Guid Cabinet = new Guid("6f1c7a52-0000-4000-8000-000000000001");
        public static readonly Guid Dialog = new Guid("6f1c7a52-0000-4000-8000-000000000002");

        public DocuwareServer()
        {
            Folder = FileSystem.GetUniqueTemporaryDirectory(true);
            FileSystem.ProtectedTemporaryFiles.Add(Path.Combine(Folder, "server.xml"));
            Directory.CreateDirectory(Path.Combine(Folder, "files"));
            var documents = "";
            for (var id = 1; id <= 5; id++)
            {
                var sections = "";
                var files = id == 2 ? new[] { "a.pdf", "b.pdf" } : id == 3 ? new[] { "note.txt" } : new[] { "doc.pdf" };
                foreach (var file in files)
                {
                    var path = Path.Combine(Folder, "files", id + "_" + file);
                    if (file.EndsWith(".pdf"))
                        Pdf(path, id);
                    else
                        File.WriteAllText(path, "text of " + id);
                    FileSystem.ProtectedTemporaryFiles.Add(path);
                    sections += "<Section File=\"files/" + id + "_" + file + "\" />";
                }
                // Values derive from the id. NAME alternates with parity, and AMOUNT is id times
                // ten plus .5, so id 2 gives 20.5. The DOCDATE day equals the id, and STATUS is
                // "new" for all, which the default export filter matches. The StoreDate day digit
                // also follows parity.
                documents += "<Document Id=\"" + id + "\" StoreUser=\"anna\" StoreDate=\"2024-01-3" + (id % 2) + "T10:00:00\" ModifyUser=\"ben\" ModifyDate=\"2024-02-01T09:30:00\">" +
                             "<Value Field=\"NAME\">" + (id % 2 == 0 ? "Smith" : "Miller") + "</Value><Value Field=\"AMOUNT\">" + (id * 10) + ".5</Value>" +
                             "<Value Field=\"DOCDATE\">2024-03-0" + id + "T00:00:00</Value><Value Field=\"STATUS\">new</Value>" + sections + "</Document>";
            }
            File.WriteAllText(Path.Combine(Folder, "server.xml"),
                "<Server Organization=\"Example Org\" PageSize=\"2\"><User Name=\"admin\" Password=\"secret\" />" +
                "<FileCabinet Id=\"" + Cabinet + "\" Name=\"Invoices\">" +
                "<Field Name=\"NAME\" Type=\"Text\" /><Field Name=\"AMOUNT\" Type=\"Decimal\" /><Field Name=\"DOCDATE\" Type=\"Date\" /><Field Name=\"STATUS\" Type=\"Text\" />" +
                "<Dialog Id=\"" + Dialog + "\" Name=\"Search\" /><Stamp Id=\"" + Guid.NewGuid() + "\" Name=\"Exported\" />" + documents + "</FileCabinet></Server>");
        }

        public string Folder { get; }

        /// <summary>
        /// The folder's file URI serves as the service URL in the export configurations.
        /// </summary>
        public string Url => new Uri(Folder).AbsoluteUri;

        /// <summary>
        /// Writes a PDF of blank pages; pages is the page count, and callers pass the document id.
        /// </summary>
        public static void Pdf(string path, int pages)
        {
            using (var document = new PdfDocument())
            {
                for (var i = 0; i < pages; i++)
                    document.AddPage();
                document.Save(path);
            }
        }
    }
}
