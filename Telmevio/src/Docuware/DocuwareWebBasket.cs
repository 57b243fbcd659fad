/*
 * Describes a web basket, its assigned cabinet and whether it is the default. ToString gives the
 * name, or an empty string.
 */
using System;

namespace Telmevio.Docuware
{
    public class DocuwareWebBasket
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public Guid Guid { get; set; }
        public Guid AssignedCabinetId { get; set; }
        public bool IsDefault { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
