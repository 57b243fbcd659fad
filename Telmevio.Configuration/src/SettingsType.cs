namespace Telmevio.Configuration
{
    /// <summary>
    /// The kind of a setting, as the Type attribute of a Setting element names it.
    /// </summary>
    public enum SettingsType
    {
        Simple,
        Sql,
        DocuwareSearch,
        DocuwareMetadataUpdate,
        Annotation,
        Barcode,
        File,
        Ocr
    }
}
