using System.Collections.Generic;
using System.IO;
using System.Text;
using Scriban;
using Scriban.Runtime;
using Telmevio.Docuware;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// An index file rendered from a Scriban template; the document's fields and the additional
    /// variables are its variables, by name.
    /// </summary>
    public class ScribanIndexFile : IIndexFile
    {
        private readonly Dictionary<string, object> _variables = new Dictionary<string, object>();
        private readonly StringBuilder _content = new StringBuilder();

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
            var globals = new ScriptObject();
            if (Metadata != null)
                foreach (var field in Metadata)
                    globals.SetValue(field.FieldName, field.FieldValue, false);
            foreach (var variable in _variables)
                globals.SetValue(variable.Key, variable.Value, false);
            var context = new TemplateContext();
            context.PushGlobal(globals);

            if (!AppendToExisting)
                _content.Clear();
            _content.Append(Template.Parse(TemplateDefinition ?? string.Empty).Render(context));
        }

        public void Save(Encoding encoding)
        {
            File.WriteAllText(TargetFileName, _content.ToString(), encoding);
        }
    }
}
