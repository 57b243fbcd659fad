using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration
{
    /// <summary>
    /// A single setting of a Settings group.
    /// </summary>
    public interface ISetting
    {
        string Name { get; set; }

        string GroupName { get; set; }

        SettingsType Type { get; set; }

        object Value { get; set; }

        IEnumerable<XElement> GetXml();
    }
}
