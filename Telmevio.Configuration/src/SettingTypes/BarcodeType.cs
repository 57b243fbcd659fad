/*
 * Holds the barcode recognition settings, all as plain strings except one flag, and GetXml writes
 * each property as an element of the same name, in declaration order. The element names are
 * literal strings, so renaming a property does not rename its element. No value is parsed or
 * checked here.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration.SettingTypes
{
    public class BarcodeType : IComplexSetting
    {
        public string CodeType { get; set; }
        public string RecognitionRegion { get; set; }
        public string AdministrationRegion { get; set; }
        public string Orientation { get; set; }
        /// <summary>
        /// Both lengths are text, so a non-number or empty value is stored unchanged; no range
        /// check between minimum and maximum happens here.
        /// </summary>
        public string MinimumLength { get; set; }
        public string MaximumLength { get; set; }
        public string Prefix { get; set; }
        public string ErrorPrefix { get; set; }
        public string SplitValue { get; set; }
        public string ValueDelimiter { get; set; }
        public string RemoveAtStart { get; set; }
        public string RemoveAtEnd { get; set; }
        public string ValueExtraction { get; set; }
        /// <summary>
        /// The only bool; XElement writes it as the text true or false.
        /// </summary>
        public bool MergeValue { get; set; }

        public SettingsType SettingType => SettingsType.Barcode;

        public IEnumerable<XElement> GetXml()
        {
            // A null string gives an empty element, so the output always has the same fourteen
            // elements.
            return new[]
            {
                new XElement("CodeType", CodeType),
                new XElement("RecognitionRegion", RecognitionRegion),
                new XElement("AdministrationRegion", AdministrationRegion),
                new XElement("Orientation", Orientation),
                new XElement("MinimumLength", MinimumLength),
                new XElement("MaximumLength", MaximumLength),
                new XElement("Prefix", Prefix),
                new XElement("ErrorPrefix", ErrorPrefix),
                new XElement("SplitValue", SplitValue),
                new XElement("ValueDelimiter", ValueDelimiter),
                new XElement("RemoveAtStart", RemoveAtStart),
                new XElement("RemoveAtEnd", RemoveAtEnd),
                new XElement("ValueExtraction", ValueExtraction),
                new XElement("MergeValue", MergeValue)
            };
        }
    }
}
