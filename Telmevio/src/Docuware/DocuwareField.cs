/*
 * Describes one file cabinet field: its database and display names, type and input constraints.
 * Fields sort by display name, and ToString gives both names.
 */
using System;

namespace Telmevio.Docuware
{
    public class DocuwareField : IComparable<DocuwareField>
    {
        public string DatabaseName { get; set; }
        public string DisplayName { get; set; }
        public Type FieldType { get; set; }
        public string OriginalFieldType { get; set; }
        public int DecimalPlaces { get; set; }
        public bool IsFulltext { get; set; }
        public bool IsKeyword { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsMandatory { get; set; }
        public int FieldLength { get; set; }
        public string PredefinedValue { get; set; }
        public bool HasList { get; set; }
        public bool HasTime { get; set; }
        public bool IsVisible { get; set; }

        public int CompareTo(DocuwareField other)
        {
            // Uses string.CompareTo, which is culture-sensitive. The DisplayName of this instance
            // must not be null.
            return DisplayName.CompareTo(other.DisplayName);
        }

        /// <summary>
        /// Gives "DatabaseName (DisplayName)", for example "NAME (Name)", with "(null)" standing in
        /// for a missing part.
        /// </summary>
        public override string ToString() => $"{DatabaseName ?? "(null)"} ({DisplayName ?? "(null)"})";
    }
}
