/*
 * Holds a DocuWare field's type together with its database field name.
 */
using DocuWare.Platform.ServerClient;

namespace Telmevio.Docuware.PlatformServices
{
    internal class FieldWrapper
    {
        public DWFieldType DWFieldType { get; internal set; }
        public string DBFieldName { get;  set; }

    }
}
