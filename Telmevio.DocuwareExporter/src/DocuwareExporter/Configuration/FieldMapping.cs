namespace Telmevio.DocuwareExporter.Configuration
{
    /// <summary>
    /// A field name and its value, for search filters and index updates.
    /// </summary>
    public class FieldMapping
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
