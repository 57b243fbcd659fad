using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration
{
    /// <summary>
    /// Contains a single setting from configuration
    /// </summary>
    public class Setting : ISetting
    {
        /// <summary>
        /// Xml element name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Xml element of the parent element
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Setting type
        /// </summary>
        public SettingsType Type { get; set; }

        /// <summary>
        /// Returns the value to the setting.
        /// If its a simple setting value will be a string else a set of xml nodes
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Returns the setting as Xml element
        /// on Simple setting an exception will be thrown
        /// </summary>
        /// <returns></returns>
        public IEnumerable<XElement> GetXml()
        {
            // Simple settings hold a plain value rather than XML, so asking for XML throws.
            if (Type == SettingsType.Simple)
                throw new System.InvalidOperationException("GetXml can not be used for SimpleType");
            // A non-null Value must implement IComplexSetting, otherwise the cast throws. A null
            // Value returns null rather than an empty sequence.
            return Value != null ? ((IComplexSetting)Value).GetXml() : null;
        }
    }
}
