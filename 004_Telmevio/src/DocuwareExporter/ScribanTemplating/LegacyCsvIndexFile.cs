using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Telmevio.Common;
using Telmevio.Docuware;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// An index file of the former versions: the document template once at the top of the file,
    /// then the repetition template once per document. {FIELD} stands for a field or variable,
    /// {[cr]} {[lf]} {[crlf]} {[tab]} for those characters.
    /// </summary>
    public class LegacyCsvIndexFile : IIndexFile
    {
        private readonly string _documentTemplate;
        private readonly string _repetitionTemplate;
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly StringBuilder _content = new StringBuilder();

        public LegacyCsvIndexFile(string documentTemplate, string repetitionTemplate)
        {
            _documentTemplate = documentTemplate ?? string.Empty;
            _repetitionTemplate = repetitionTemplate ?? string.Empty;
        }

        public string TemplateDefinition { get; set; }
        public string TargetFileName { get; set; }
        public bool AppendToExisting { get; set; }
        public MetadataCollection Metadata { get; set; }

        public void AddAdditionalVariable(string name, object value)
        {
            _variables[name] = value;
        }

        public void AddContent()
        {
            if (!AppendToExisting || _content.Length == 0)
            {
                _content.Clear();
                _content.Append(Replace(_documentTemplate));
            }
            _content.Append(Replace(_repetitionTemplate));
        }

        private string Replace(string template)
        {
            if (Metadata != null)
                foreach (var field in Metadata)
                    template = template.Replace("{" + field.FieldName + "}", field.FieldValue);
            foreach (var variable in _variables)
                template = template.Replace("{" + variable.Key + "}", Convert.ToString(variable.Value));
            return template.ReplaceInvariant("{[crlf]}", "\r\n")
                .ReplaceInvariant("{[cr]}", "\r")
                .ReplaceInvariant("{[lf]}", "\n")
                .ReplaceInvariant("{[tab]}", "\t");
        }

        public void Save(Encoding encoding)
        {
            File.WriteAllText(TargetFileName, _content.ToString(), encoding);
        }
    }
}
