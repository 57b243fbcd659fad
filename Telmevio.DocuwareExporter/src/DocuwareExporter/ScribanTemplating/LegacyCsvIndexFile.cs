using System;
using Telmevio.Common;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// An index file of the former versions: the document template once at the top of the file,
    /// then the repetition template once per document. {FIELD} stands for a field or variable,
    /// {[cr]} {[lf]} {[crlf]} {[tab]} for those characters.
    /// </summary>
    public class LegacyCsvIndexFile : IndexFileBase
    {
        private readonly string _documentTemplate;
        private readonly string _repetitionTemplate;

        public LegacyCsvIndexFile(string documentTemplate, string repetitionTemplate)
        {
            _documentTemplate = documentTemplate ?? string.Empty;
            _repetitionTemplate = repetitionTemplate ?? string.Empty;
        }

        public override void AddContent()
        {
            if (!AppendToExisting || Content.Length == 0)
            {
                Content.Clear();
                Content.Append(Replace(_documentTemplate));
            }
            Content.Append(Replace(_repetitionTemplate));
        }

        private string Replace(string template)
        {
            if (Metadata != null)
                foreach (var field in Metadata)
                    template = template.Replace("{" + field.FieldName + "}", field.FieldValue);
            foreach (var variable in Variables)
                template = template.Replace("{" + variable.Key + "}", Convert.ToString(variable.Value));
            return template.ReplaceInvariant("{[crlf]}", "\r\n")
                .ReplaceInvariant("{[cr]}", "\r")
                .ReplaceInvariant("{[lf]}", "\n")
                .ReplaceInvariant("{[tab]}", "\t");
        }
    }
}
