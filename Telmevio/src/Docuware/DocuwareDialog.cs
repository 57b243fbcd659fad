/*
 * Describes a dialog and the file cabinet it belongs to. ToString gives the name, or an empty
 * string when the name is null.
 */
using System;

namespace Telmevio.Docuware
{
    public class DocuwareDialog
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public DialogType DialogType { get; set; }
        public string AssociatedFileCabinetName { get; set; }
        public Guid AssociatedFileCabinetGuid { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
