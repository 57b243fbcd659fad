using System.Text;
using Telmevio.Docuware;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// An index file written beside the exported documents.
    /// </summary>
    public interface IIndexFile
    {
        string TemplateDefinition { get; set; }

        string TargetFileName { get; set; }

        /// <summary>
        /// True: each AddContent adds to the content; false: it replaces it.
        /// </summary>
        bool AppendToExisting { get; set; }

        /// <summary>
        /// The fields of the current document.
        /// </summary>
        MetadataCollection Metadata { get; set; }

        void AddAdditionalVariable(string name, object value);

        /// <summary>
        /// Renders the current document into the content.
        /// </summary>
        void AddContent();

        void Save(Encoding encoding);
    }
}
