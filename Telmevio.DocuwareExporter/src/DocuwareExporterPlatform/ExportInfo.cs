/*
 * Holds the group path, target path and file name for one export.
 */
namespace Telmevio.DocuwareExporterPlatform
{
    class ExportInfo
    {
        public string GroupPath { get; set; }
        public string TargetPath { get; set; }
        public string FileName { get; set; }
    }
}
