/*
 * Binds the settings of one export to a Configuration. The constructor assigns BaseConfiguration,
 * fills the attributed properties through InitializeGeneralConfiguration and reads the two
 * field-mapping lists through GetValueList. SaveConfiguration writes the lists and the properties
 * back the same way. Each default is given as text: numbers such as "300", the bools as "False",
 * and the enum values as member names such as "OriginalFormat", "All" and "Disabled".
 */
using System;
using System.Collections.Generic;
using Telmevio.Configuration;
using Telmevio.DocuwareExporterPlatform;

namespace Telmevio.DocuwareExporter.Configuration
{
    /// <summary>
    /// The settings of one export, as general values and value lists of a configuration.
    /// </summary>
    public class ConfigurationProfile : ClientConfigurationBase
    {
        public ConfigurationProfile(Telmevio.Configuration.Configuration configuration)
        {
            BaseConfiguration = configuration;
            InitializeGeneralConfiguration(this);
            // Neither list has a ConfigurationProperty attribute, so each is read by its property
            // name. A missing list becomes an empty one, so both are non-null after construction.
            DWArchivFilter = configuration.GetValueList<FieldMapping>(nameof(DWArchivFilter)) ?? new List<FieldMapping>();
            DWArchivUpdateIndex = configuration.GetValueList<FieldMapping>(nameof(DWArchivUpdateIndex)) ?? new List<FieldMapping>();
        }

        [ConfigurationProperty(DefaultValue = "")]
        public string DWServiceUrl { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string DWOrganization { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string DWUser { get; set; }

        /// <summary>
        /// The password as encrypted text.
        /// </summary>
        [ConfigurationProperty(DefaultValue = "")]
        public string DWPassword { get; set; }

        [ConfigurationProperty(DefaultValue = "00000000-0000-0000-0000-000000000000")]
        public Guid DWArchivGuid { get; set; }

        [ConfigurationProperty(DefaultValue = "00000000-0000-0000-0000-000000000000")]
        public Guid DWSearchDialog { get; set; }

        /// <summary>
        /// Search filters: a field and its value each.
        /// </summary>
        public List<FieldMapping> DWArchivFilter { get; set; }

        /// <summary>
        /// Index fields written after the export: a field and its value each.
        /// </summary>
        public List<FieldMapping> DWArchivUpdateIndex { get; set; }

        [ConfigurationProperty(DefaultValue = "DWSearch")]
        public SearchMode SearchMode { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string SqlConnectionString { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string SqlSearchQuery { get; set; }

        [ConfigurationProperty(DefaultValue = "OriginalFormat")]
        public ExportMode ExportMode { get; set; }

        /// <summary>
        /// The name of an ExportTarget.
        /// </summary>
        [ConfigurationProperty(DefaultValue = "Folder")]
        public string ExportTarget { get; set; }

        [ConfigurationProperty(DefaultValue = "All")]
        public ExportCoverage ExportCoverage { get; set; }

        [ConfigurationProperty(DefaultValue = "0")]
        public int SectionIndex { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string ExportPath { get; set; }

        [ConfigurationProperty(DefaultValue = "{DWDOCID}")]
        public string FileName { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string GroupPath { get; set; }

        [ConfigurationProperty(DefaultValue = "Export")]
        public string GroupFileNamePattern { get; set; }

        [ConfigurationProperty(DefaultValue = "Disabled")]
        public IndexFileMode IndexFileMode { get; set; }

        [ConfigurationProperty(DefaultValue = "index.csv")]
        public string IndexFileNamePattern { get; set; }

        [ConfigurationProperty(DefaultValue = "utf-8")]
        public string IndexFileEncoding { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string TemplateFile { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string IndexFileDocumentTemplate { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string IndexFileRepetitionTemplate { get; set; }

        [ConfigurationProperty(DefaultValue = "False")]
        public bool EnableStamps { get; set; }

        [ConfigurationProperty(DefaultValue = "")]
        public string DWStampName { get; set; }

        [ConfigurationProperty(DefaultValue = "False")]
        public bool StampBeforeExport { get; set; }

        [ConfigurationProperty(DefaultValue = "1")]
        public int StampLayer { get; set; }

        [ConfigurationProperty(DefaultValue = "0")]
        public int StampPosX { get; set; }

        [ConfigurationProperty(DefaultValue = "0")]
        public int StampPosY { get; set; }

        /// <summary>
        /// The name of a TiffCompression.
        /// </summary>
        [ConfigurationProperty(DefaultValue = "Lzw")]
        public string TiffCompression { get; set; }

        [ConfigurationProperty(DefaultValue = "300")]
        public int TiffResolution { get; set; }

        /// <summary>
        /// Stores the profile in its configuration file.
        /// </summary>
        public void SaveConfiguration()
        {
            // Each list is written under the same name that the constructor reads it from, so a
            // list survives a save and a later load.
            BaseConfiguration.SetValueList(nameof(DWArchivFilter), DWArchivFilter);
            BaseConfiguration.SetValueList(nameof(DWArchivUpdateIndex), DWArchivUpdateIndex);
            SaveGeneralConfiguration(this);
        }
    }
}
