using Scriban;
using Telmevio.Common;

namespace Telmevio.DocuwareExporter.ScribanTemplating
{
    /// <summary>
    /// Resolves a search or update value: a Scriban template ({{ ... }}) is rendered, then the
    /// $DATE functions are replaced.
    /// </summary>
    public class SearchCriteriaParser
    {
        public string ParseValue(string value)
        {
            if (value != null && value.Contains("{{"))
                value = Template.Parse(value).Render();
            return value == null ? null : Utils.TryParseDateFunction(value);
        }
    }
}
