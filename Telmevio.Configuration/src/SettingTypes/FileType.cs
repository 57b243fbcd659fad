/*
 * Holds five string settings and writes each as an element named after its property, in
 * declaration order. No value is parsed, checked or converted here.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration.SettingTypes
{
    public class FileType : IComplexSetting
    {
        public string SplitValue { get; set; }
        public string ValueDelimiter { get; set; }
        public string RemoveAtStart { get; set; }
        public string RemoveAtEnd { get; set; }
        public string ValueExtraction { get; set; }

        public SettingsType SettingType => SettingsType.File;

        public IEnumerable<XElement> GetXml()
        {
            // Null properties become empty elements, so the output always has five elements.
            return new[]
            {
                new XElement("SplitValue", SplitValue),
                new XElement("ValueDelimiter", ValueDelimiter),
                new XElement("RemoveAtStart", RemoveAtStart),
                new XElement("RemoveAtEnd", RemoveAtEnd),
                new XElement("ValueExtraction", ValueExtraction)
            };
        }
    }
}
