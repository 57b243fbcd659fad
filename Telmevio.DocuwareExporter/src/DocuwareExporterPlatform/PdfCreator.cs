using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Telmevio.DocuwareExporterPlatform
{
    /// <summary>
    /// Merges PDF files into one.
    /// </summary>
    public class PdfCreator
    {
        /// <summary>
        /// Writes the pages of the files, in their order, into the target file.
        /// </summary>
        public void MergeDocuments(string targetFile, string[] files)
        {
            using (var target = new PdfDocument())
            {
                foreach (var file in files)
                    using (var source = PdfReader.Open(file, PdfDocumentOpenMode.Import))
                        foreach (var page in source.Pages)
                            target.AddPage(page);
                target.Save(targetFile);
            }
        }
    }
}
