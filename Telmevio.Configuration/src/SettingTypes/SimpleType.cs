/*
 * Wraps a single string as a setting and writes it as one Value element; Name is not written. The
 * attached SimpleTypeConverter lets code that uses a TypeDescriptor turn a plain string into a
 * SimpleType. ToString gives the same string back, so the value goes through text and back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Linq;

namespace Telmevio.Configuration.SettingTypes
{
    /// <summary>
    /// A setting that holds a plain string value.
    /// </summary>
    [TypeConverter(typeof(SimpleTypeConverter))]
    public class SimpleType : IComplexSetting
    {
        /// <summary>
        /// Not part of GetXml output, so the name is lost when only that xml is kept.
        /// </summary>
        public string Name { get; set; }

        public string Value { get; set; }

        public SettingsType SettingType => SettingsType.Simple;

        public IEnumerable<XElement> GetXml()
        {
            return new[] { new XElement("Value", Value) };
        }

        public override string ToString()
        {
            // Returns null when Value is null.
            return Value;
        }
    }

    /// <summary>
    /// Converts a string into a SimpleType holding it.
    /// </summary>
    public class SimpleTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Only strings are wrapped. Any other input goes to the base TypeConverter, which
            // throws NotSupportedException for types it cannot handle.
            return value is string text ? new SimpleType { Value = text } : base.ConvertFrom(context, culture, value);
        }
    }
}
