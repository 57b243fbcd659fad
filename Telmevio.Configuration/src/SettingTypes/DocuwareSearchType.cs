/*
 * Stores a cabinet Guid, a search operator and search criteria as three elements. The criteria
 * reuse DocuwareMetadataUpdateType.GetFieldsXml, so they take the same Fields layout as a metadata
 * update.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Telmevio.Docuware;

namespace Telmevio.Configuration.SettingTypes
{
    public class DocuwareSearchType : IComplexSetting
    {
        public Guid FileCabinetGuid { get; set; }

        public string SearchOperator { get; set; }

        public MetadataCollection SearchCriteria { get; set; }

        public SettingsType SettingType => SettingsType.DocuwareSearch;

        public IEnumerable<XElement> GetXml()
        {
            // A null operator gives an empty Operator element, and null criteria give an empty
            // Fields element.
            return new[]
            {
                new XElement("DocuwareFileCabinet", FileCabinetGuid),
                new XElement("Operator", SearchOperator),
                DocuwareMetadataUpdateType.GetFieldsXml(SearchCriteria)
            };
        }
    }
}
