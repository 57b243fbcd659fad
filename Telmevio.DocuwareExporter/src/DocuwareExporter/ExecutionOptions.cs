namespace Telmevio.DocuwareExporter
{
    /// <summary>
    /// Values given on the command line; a value left null keeps the configuration's.
    /// </summary>
    public class ExecutionOptions
    {
        public string LicensedOrganisation { get; set; }

        public string Query { get; set; }
        public string UpdateData { get; set; }
        public string FileCabinet { get; set; }
        public string SearchDialog { get; set; }

        public bool OverrideQuery => Query != null;
        public bool OverrideUpdateData => UpdateData != null;
        public bool OverrideFileCabinet => FileCabinet != null;
        public bool OverrideSearchDialog => SearchDialog != null;
    }
}
