/*
 * Carries a document's id, file paths, metadata and storage details, plus an untyped native object
 * kept for the proxy. GetDataString flattens these values into a pipe-separated string. Ordering
 * and equality both depend on DocumentId alone.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace Telmevio.Docuware
{
    public class Document : IComparable<Document>, IEquatable<Document>
    {
        #region members and fields

        /// <summary>
        /// Set and read only through the generic accessors. GetDocuwareDocumentObject casts back to
        /// T, so asking for a type other than the one stored fails at the cast.
        /// </summary>
        private object _docuwareDocumentObject;

        private string _virtualExtension;

        private string _virtualExtensionPdf;

        private List<string> _files;

        #endregion members

        public int DocumentId { get; set; }
        public int OriginalDocumentId { get; set; }
        public string OriginalFilename { get; set; }
        public Guid FileCabinetGuid { get; set; }
        public string Extension { get; set; }

        /// <summary>
        /// Normalized file extension which refers to the extension of the document pages.
        /// </summary>
        public string VirtualExtension
        {
            get { return _virtualExtension; }
            set { _virtualExtension = value; }
        }

        /// <summary>
        /// The normalized file extension as pdf. This value is only set after the export to file system.
        /// </summary>
        public string VirtualExtensionPdf
        {
            get { return _virtualExtensionPdf; }
            set { _virtualExtensionPdf = value; }
        }

        public string Name { get; set; }
        public bool NoDocument { get; set; }
        public List<string> Files
        {
            // Created on first read, so Files never returns null. After it is set to null, the
            // next read gives a fresh empty list.
            get { return _files ?? (_files = new List<string>()); }
            set { _files = value; }
        }

        public MetadataCollection MetadataList { get; set; }
        public bool IsWebBasketDocument { get; set; }
        public bool IsIntellixGreen { get; set; }
        public string IntellixThrust { get; set; }

        // short document info
        public long Size { get; set; }
        public string StoreUser { get; set; }
        public DateTime StoreDate { get; set; }
        public DocumentVersion DocumentVersion { get; set; }
        public int PageCount { get; set; }
        public DateTime ModificationDate { get; set; }
        public string ModificationUser { get; set; }
        public DateTime LockDate { get; set; }
        public string LockUser { get; set; }
        public bool CheckedOut { get; set; }
        public int SectionCount { get; set; }

        
        public void SetDocuwareDocumentObject<T>(T document)
        {
            _docuwareDocumentObject = document;
        }

        public T GetDocuwareDocumentObject<T>()
        {
            return (T)_docuwareDocumentObject;
        }

        #region Default document data

        /// <summary>
        /// Returns a string suited to add the key "_telmevio_dwdata" to the index hits
        /// </summary>
        /// <returns>Data string</returns>
        public string GetDataString()
        {
            StringBuilder sb = new StringBuilder();
            
            // A missing version is written as 1.0 with an empty comment.
            DocumentVersion docVer = this.DocumentVersion ?? new DocumentVersion(1, 0, "");


            // Each entry is written as key|value|, so DocumentId 42 followed by Extension "pdf"
            // starts the string with "DW_ID|42|DW_EX|pdf|".
            sb.AppendFormat("DW_ID|{0}|", DocumentId);
            sb.AppendFormat("DW_EX|{0}|", Extension);
            sb.AppendFormat("DW_SZ|{0}|", Size);
            sb.AppendFormat("DW_SU|{0}|", StoreUser);
            // AppendFormat formats dates with the current culture, so the text depends on the
            // machine's settings.
            sb.AppendFormat("DW_SD|{0}|", StoreDate);

            sb.AppendFormat("DW_PC|{0}|", PageCount);
            sb.AppendFormat("DW_VN|{0}|", docVer.ToString());
            sb.AppendFormat("DW_VC|{0}|", docVer.Comment);

            sb.AppendFormat("DW_MD|{0}|", ModificationDate);
            sb.AppendFormat("DW_MU|{0}|", ModificationUser);
            sb.AppendFormat("DW_CO|{0}|", CheckedOut.ToString());

            if (MetadataList != null)
            {
                // Metadata fields follow the fixed keys as FieldName|FieldValue| pairs, in
                // collection order.
                foreach (var mdField in MetadataList)
                    sb.AppendFormat("{0}|{1}|", mdField.FieldName, mdField.FieldValue);
            }
            return sb.ToString();
        }
        #endregion

        #region IComparable

        public int CompareTo(Document other)
        {
            // A null argument returns -1, which places this instance before null.
            if (other == null) return -1;
            return this.DocumentId.CompareTo(other.DocumentId);
        }

        #endregion

        #region IEquatable

        public bool Equals(Document other)
        {
            // Two documents are equal when their DocumentId matches, whatever their files or
            // metadata.
            return other != null && this.DocumentId.Equals(other.DocumentId);
        }

        #endregion
    }
}
