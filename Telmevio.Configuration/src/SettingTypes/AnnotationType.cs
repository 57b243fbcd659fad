/*
 * Holds the settings of an annotation as strings plus two flags, and GetXml writes them as five
 * sibling elements in a fixed order. Each flag is not an element of its own: it becomes the
 * Predefined or Custom value of the Type attribute on the Position or Pages element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration.SettingTypes
{
    public class AnnotationType : IComplexSetting
    {
        public string Position { get; set; }

        public bool IsPredefinedPosition { get; set; }

        public string Pages { get; set; }

        public bool IsPredefinedPages { get; set; }

        public string Content { get; set; }

        public string ContentType { get; set; }

        public string Size { get; set; }

        public string MaintainAspectRatio { get; set; }

        public SettingsType SettingType => SettingsType.Annotation;

        public IEnumerable<XElement> GetXml()
        {
            // A null ContentType is written as an empty Type attribute, because XAttribute refuses
            // a null value; a null string elsewhere just gives an empty element.
            return new[]
            {
                new XElement("Position", new XAttribute("Type", IsPredefinedPosition ? "Predefined" : "Custom"), Position),
                new XElement("Pages", new XAttribute("Type", IsPredefinedPages ? "Predefined" : "Custom"), Pages),
                new XElement("Content", new XAttribute("Type", ContentType ?? string.Empty), Content),
                new XElement("Size", Size),
                new XElement("MaintainAspectRatio", MaintainAspectRatio)
            };
        }
    }
}
