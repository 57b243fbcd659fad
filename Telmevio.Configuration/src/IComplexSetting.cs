using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration
{
    /// <summary>
    /// The value of a setting that is stored as a set of xml elements.
    /// </summary>
    public interface IComplexSetting
    {
        SettingsType SettingType { get; }

        /// <summary>
        /// Returns the elements that SettingsProvider reads back into the same value.
        /// </summary>
        IEnumerable<XElement> GetXml();
    }
}
