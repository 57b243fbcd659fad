/*
 * Holds thirteen string settings, and GetXml writes each as an element named after its property,
 * in declaration order. Nothing is parsed here, so the lengths, the regex and the language stay
 * free text. A null property gives an empty element, so the output always has the same thirteen
 * elements.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration.SettingTypes
{
    public class OcrType : IComplexSetting
    {
        public string Language { get; set; }
        public string RecognitionRegion { get; set; }
        public string ValidCharacters { get; set; }
        /// <summary>
        /// Stored as text only; an invalid pattern is not detected here.
        /// </summary>
        public string FilterRegex { get; set; }
        /// <summary>
        /// Text, not a number, so a value such as "abc" passes through unchanged.
        /// </summary>
        public string MinimumLength { get; set; }
        public string MaximumLength { get; set; }
        public string StartsWith { get; set; }
        public string EndsWith { get; set; }
        public string RemoveAtStart { get; set; }
        public string RemoveAtEnd { get; set; }
        public string SplitValue { get; set; }
        public string ValueDelimiter { get; set; }
        public string ValueExtraction { get; set; }

        public SettingsType SettingType => SettingsType.Ocr;

        public IEnumerable<XElement> GetXml()
        {
            // The order differs from BarcodeType: here SplitValue comes after RemoveAtEnd, while
            // BarcodeType writes it before RemoveAtStart.
            return new[]
            {
                new XElement("Language", Language),
                new XElement("RecognitionRegion", RecognitionRegion),
                new XElement("ValidCharacters", ValidCharacters),
                new XElement("FilterRegex", FilterRegex),
                new XElement("MinimumLength", MinimumLength),
                new XElement("MaximumLength", MaximumLength),
                new XElement("StartsWith", StartsWith),
                new XElement("EndsWith", EndsWith),
                new XElement("RemoveAtStart", RemoveAtStart),
                new XElement("RemoveAtEnd", RemoveAtEnd),
                new XElement("SplitValue", SplitValue),
                new XElement("ValueDelimiter", ValueDelimiter),
                new XElement("ValueExtraction", ValueExtraction)
            };
        }
    }
}
