using Scriban;
using Scriban.Runtime;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// An index file rendered from a Scriban template; the document's fields and the additional
    /// variables are its variables, by name.
    /// </summary>
    public class ScribanIndexFile : IndexFileBase
    {
        public override void AddContent()
        {
            var globals = new ScriptObject();
            if (Metadata != null)
                foreach (var field in Metadata)
                    globals.SetValue(field.FieldName, field.FieldValue, false);
            foreach (var variable in Variables)
                globals.SetValue(variable.Key, variable.Value, false);
            var context = new TemplateContext();
            context.PushGlobal(globals);

            if (!AppendToExisting)
                Content.Clear();
            Content.Append(Template.Parse(TemplateDefinition ?? string.Empty).Render(context));
        }
    }
}
