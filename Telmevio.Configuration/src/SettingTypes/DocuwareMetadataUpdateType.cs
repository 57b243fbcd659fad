/*
 * Stores a file cabinet Guid and a metadata list as a DocuwareFileCabinet element followed by a
 * Fields element. GetFieldsXml builds the Fields element and is shared with DocuwareSearchType, so
 * both settings write their fields in the same shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Telmevio.Docuware;

namespace Telmevio.Configuration.SettingTypes
{
    public class DocuwareMetadataUpdateType : IComplexSetting
    {
        public Guid FileCabinetGuid { get; set; }

        public MetadataCollection MetadataCollection { get; set; }

        public SettingsType SettingType => SettingsType.DocuwareMetadataUpdate;

        public IEnumerable<XElement> GetXml()
        {
            return new[]
            {
                new XElement("DocuwareFileCabinet", FileCabinetGuid),
                GetFieldsXml(MetadataCollection)
            };
        }

        /// <summary>
        /// A Fields element with a Field element (Name, Value) for each entry.
        /// </summary>
        internal static XElement GetFieldsXml(MetadataCollection fields)
        {
            // A null collection yields an empty Fields element. A null FieldValue becomes an empty
            // Value attribute, because XAttribute refuses null; FieldName must not be null.
            return new XElement("Fields", (fields ?? new MetadataCollection()).Select(m =>
                new XElement("Field", new XAttribute("Name", m.FieldName), new XAttribute("Value", m.FieldValue ?? string.Empty))));
        }
    }
}
