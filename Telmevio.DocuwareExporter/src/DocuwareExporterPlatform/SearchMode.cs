namespace Telmevio.DocuwareExporterPlatform
{
    /// <summary>
    /// Where the documents to export are searched: in DocuWare or with an SQL query.
    /// </summary>
    public enum SearchMode
    {
        DWSearch,
        SqlSearch
    }
}
