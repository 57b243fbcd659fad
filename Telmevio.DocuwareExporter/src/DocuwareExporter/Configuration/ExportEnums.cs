namespace Telmevio.DocuwareExporter.Configuration
{
    /// <summary>
    /// Where the exported documents go.
    /// </summary>
    public enum ExportTarget
    {
        Folder,
        ZipFile,
        MergedPdf
    }

    /// <summary>
    /// The form in which a document is exported.
    /// </summary>
    public enum ExportMode
    {
        Disabled,
        OriginalFormat,
        OriginalFormatZipped,
        Pdf,
        PdfWithAnnotations,
        Tiff,
        TiffWithAnnotations
    }

    /// <summary>
    /// Disabled: no index file; Document: one per document; ResultSet: one for all documents.
    /// </summary>
    public enum IndexFileMode
    {
        Disabled,
        Document,
        ResultSet
    }

    /// <summary>
    /// The sections of a document that a PDF or TIFF export holds.
    /// </summary>
    public enum ExportCoverage
    {
        All,
        FirstSection,
        LastSection,
        SectionIndex
    }
}
