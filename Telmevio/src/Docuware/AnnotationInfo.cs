/*
 * Holds the cabinet, document, section, page and layer that identify an annotation target. Section
 * and page default to 0 and layer to 1.
 */
namespace Telmevio.Docuware
{
    public class AnnotationInfo
    {
        public string CabinetId { get; set; }
        public int DocumentId { get; set; }
        public int Section { get; set; } = 0;
        public int Page { get; set; } = 0;
        public int Layer { get; set; } = 1;
    }
}
