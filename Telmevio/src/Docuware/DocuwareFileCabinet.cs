/*
 * Describes a file cabinet by name, description, database name and Guid. ToString gives the name,
 * or an empty string.
 */
using System;

namespace Telmevio.Docuware
{
    public class DocuwareFileCabinet
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DatabaseName { get; set; }
        public Guid Guid { get; set; }

        public override string ToString()
        {
            return Name ?? string.Empty;
        }
    }
}
