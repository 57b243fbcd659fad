using System;
using System.ComponentModel;

namespace Telmevio.Configuration
{
    /// <summary>
    /// Attribute to indiacte which properties of a patch-most class shall be saved as general configuration
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ConfigurationPropertyAttribute : Attribute
    {
        /// <summary>
        /// The DataType backing field is lazily defaulted to string on first read.
        /// </summary>
        private Type _dataType;
        /// <summary>
        /// Entries are written by default, so opting out needs an explicit false.
        /// </summary>
        private bool _createConfigurationEntry = true;

        /// <summary>
        /// Alternate name to property
        /// </summary>
        [Localizable(false)]
        public string SettingsName { get; set; }

        /// <summary>
        /// If "true" then value will be encrypted/decrypted. 
        /// Value will be hidden! Use carefully with Name Parameter in Get/Set method for setings defined as  /DN/HE /KEY:
        /// </summary>
        public bool IsEncrypted{ get; set; }

        /// <summary>
        /// (Optional) Provide a default value, if the ini file / general setting does not exist / is not in there.
        /// </summary>
        [Localizable(false)]
        public string DefaultValue { get; set; }
        
        /// <summary>
        /// Defines type of property to use for type casting
        /// </summary>
        [Obsolete("Not used.")]
        public Type DataType 
        { 
            // The first read of an unset DataType stores typeof(string), so it is never null
            // afterwards.
            get { return _dataType ?? (_dataType = typeof(string)); }
            set { _dataType = value; }
        }

        /// <summary>
        /// Only Entries that have a key and a value
        /// </summary>
        public bool IsGlobal { get; set; }

        /// <summary>
        /// Returns or set the category of Ini
        /// </summary>
        public string LinkedToConfigurationCategory { get; set; }

        /// <summary>
        /// Indicates that this property shall not use the global or general functions
        /// Value used for internal object calculation only 
        /// </summary>
        public bool CreateConfigurationEntry 
        {
            // This flag is honoured only when saving. Loading still reads the value into the
            // property.
            get { return _createConfigurationEntry; }
            set { _createConfigurationEntry = value; }
        }
    }
}
