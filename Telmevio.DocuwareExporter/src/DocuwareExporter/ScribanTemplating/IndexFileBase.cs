using System.Collections.Generic;
using System.IO;
using System.Text;
using Telmevio.Docuware;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// What the index files share: the variables of the current document and the content that
    /// AddContent builds and Save writes.
    /// </summary>
    public abstract class IndexFileBase : IIndexFile
    {
        protected readonly Dictionary<string, object> Variables = new Dictionary<string, object>();
        protected readonly StringBuilder Content = new StringBuilder();

        public string TemplateDefinition { get; set; }
        public string TargetFileName { get; set; }
        public bool AppendToExisting { get; set; }
        public MetadataCollection Metadata { get; set; }

        public void AddAdditionalVariable(string name, object value)
        {
            Variables[name] = value;
        }

        public abstract void AddContent();

        public void Save(Encoding encoding)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(TargetFileName)));
            File.WriteAllText(TargetFileName, Content.ToString(), encoding);
        }
    }
}
