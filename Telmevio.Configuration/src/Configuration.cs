using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using Telmevio.Common;
using log4net;

namespace Telmevio.Configuration
{
    /// <summary>
    /// Merges the settings defintion from entry assembly with patchfile
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// This uses the same prefixed logger naming as ClientConfigurationBase.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger("Extended:" + MethodInfo.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Name of Configuration for Windows GUI 
        /// </summary>
        private string _name;
        /// <summary>
        /// Category of Configuration for Windows GUI 
        /// </summary>
        private string _category = string.Empty;
        /// <summary>
        /// Contains group names with its childs
        /// </summary>
        private readonly Dictionary<string, string> _stringRessources = new Dictionary<string, string>();
        /// <summary>
        /// Contains all general settings that should be saved (Key, <string>, <Property attribute>) 
        /// </summary>
        private readonly Dictionary<string, Tuple<string, ConfigurationPropertyAttribute>> _generalSettings = new Dictionary<string, Tuple<string, ConfigurationPropertyAttribute>>();
        /// <summary>
        /// Contains all object settings that should be saved (Key, Xml structure)
        /// </summary>
        private readonly Dictionary<string, XContainer> _objectSettings = new Dictionary<string, XContainer>();

        /// <summary>
        /// Contains list of all settings at startup
        /// </summary>
        private readonly Dictionary<string, List<ISetting>> _settings = new Dictionary<string, List<ISetting>>();

        public SettingsProvider SettingsProvider { get; set; }

        /// <summary>
        /// Stores complete Xml structure of configuration for deserialization
        /// </summary>
        internal XElement XmlElement;

        [System.ComponentModel.Localizable(false)]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [System.ComponentModel.Localizable(false)]
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        public Dictionary<string, string> StringRessources
        {
            get { return _stringRessources; }
        }

        public Dictionary<string, Tuple<string, ConfigurationPropertyAttribute>> GeneralSettings
        {
            get { return _generalSettings; }
        }

        /// <summary>
        /// Returns a list of xml structures for object settings
        /// The name of element does not contain special chars i.e. "CUSTOMWORKFLOW" for "Custom Workflow"
        /// </summary>
        public Dictionary<string, XContainer> ObjectSettings
        {
            get { return _objectSettings; }
        }

        /// <summary>
        /// Returns a list of all setting groups in configuration
        /// </summary>
        public Dictionary<string, List<ISetting>> Settings
        {
            get { return _settings; }
        }

        /// <summary>
        /// Returns a single setting for specific group
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public ISetting GetValue([System.ComponentModel.Localizable(false)] string groupName,
            [System.ComponentModel.Localizable(false)] string fieldName)
        {
            // An unknown group or field throws rather than returning null, so callers must check
            // Settings before reading optional entries.
            if (!_settings.ContainsKey(groupName))
                throw new ArgumentException(groupName + " is not valid group name (Settings)");

            var list = _settings[groupName];
            foreach (var setting in list)
                if (setting.Name == fieldName)
                    return setting;

            throw new ArgumentException(fieldName + " setting does not exists.");
        }

        /// <summary>
        /// Sets entry populatad by value with strong typed information by reflection if exists or was user modified.
        /// Defaults to string-typed entry
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="fieldName"></param>
        /// <param name="value">sholuld be a string or SettingsType</param>
        public void SetValue(
            [System.ComponentModel.Localizable(false)] string groupName,
            [System.ComponentModel.Localizable(false)] string fieldName,
            object value)
        {
            // A new group is created already holding the setting. The loop below then finds it by
            // name and overwrites it with the same value.
            if (!_settings.ContainsKey(groupName))
            {
                var settings = new List<ISetting>();
                settings.Add(CreateSetting(groupName, fieldName, value));
                _settings.Add(groupName, settings);
            }

            var list = _settings[groupName];
            foreach (var setting in list)
                if (setting.Name == fieldName)
                {
                    //Update value
                    setting.Type = value is string ? SettingsType.Simple : ((IComplexSetting)value).SettingType;
                    if (setting.Type == SettingsType.Simple)
                        if (value is string)
                        {
                            //Simple types store value instead of a set of XElement 
                            var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(SettingTypes.SimpleType));
                            // When the type stays Simple, the string is parsed through the
                            // SimpleType converter rather than stored as given.
                            var convertedValue = (SettingTypes.SimpleType)converter.ConvertFrom(value);
                            setting.Value = convertedValue;
                        }
                        else
                            setting.Value = (SettingTypes.SimpleType)value;
                    else
                        setting.Value = value;
                    return;
                }

            //Create new entry (value with empty name should not be used) 
            _settings[groupName].Add(CreateSetting(groupName, fieldName, value));
        }

        /// <summary>
        /// Marks config setting as to be deleted (e.g. FORM_EXTENSION_MAPPING, 
        /// </summary>
        /// <param name="name"></param>
        public void RemoveSetting([System.ComponentModel.Localizable(false)] string name)
        {
            //Simply remove from settings list
            if (_settings.ContainsKey(name))
                _settings.Remove(name);
        }

        /// <summary>
        /// Removes setting with key that starts with [name] parameter
        /// </summary>
        public void RemoveSettingsStartsWith([System.ComponentModel.Localizable(false)] string name)
        {
            // StartsWith here uses culture-sensitive comparison.
            Log.DebugFormat("Remove settings starts with '{0}'", name);
            //Copy list to be able to remove item
            var items = new List<string>(_settings.Keys);
            foreach (var key in items)
                if (key.StartsWith(name))
                {
                    Log.DebugFormat("Setting '{0}' will be removed.", key);
                    _settings.Remove(key);
                }
        }

        /// <summary>
        /// Returns a string from the global settings. Default/Fallback value will be distributed, when provided.
        /// Throws exception if no default value and its associated property is not set.
        /// </summary>
        /// <param name="name">Name of the ini entry</param>
        /// <param name="defaultValue">(Optional) Default/Fallback value if the ini entry or the file do not exist</param>
        /// <param name="decrypt">True if the Value is encrypted, false if not</param>
        /// <returns></returns>
        public string GetGlobalValue([System.ComponentModel.Localizable(false)] string name, string defaultValue = null, bool decrypt = false)
        {
            // Global values live entirely in SettingsProvider, and this class keeps no copy.
            return this.SettingsProvider.GetGlobalValue(name, defaultValue, decrypt);
        }

        /// <summary>
        /// Provides general functionality to load/read out string values from ini-files
        /// </summary>
        /// <param name="name">Name of the ini entry</param>
        /// <param name="value">The value</param>
        /// <param name="encrypt">True if the Value has to be encrypted, otherwise false</param>
        public void SetGlobalValue([System.ComponentModel.Localizable(false)] string name, string value, bool encrypt = false)
        {
            this.SettingsProvider.SetGlobalValue(name, value, encrypt);
        }

        /// <summary>
        /// Provides general functionality to remove string values from ini-files
        /// </summary>
        /// <param name="name">Name of the ini entry</param>
        public void RemoveGlobalValue([System.ComponentModel.Localizable(false)] string name)
        {
            this.SettingsProvider.RemoveGlobalValue(name);
        }

        /// <summary>
        /// Returns a string from the settings file
        /// </summary>
        /// <param name="name">Settingsname</param>
        /// <param name="defaultValue"></param>
        /// <param name="decrypt"></param>
        /// <returns></returns>
        public string GetGeneralValue([System.ComponentModel.Localizable(false)] string name, string defaultValue = null, bool decrypt = false)
        {
            // A missing key with a null default throws, but a missing key with an empty-string
            // default returns "".
            if (!_generalSettings.ContainsKey(name) && defaultValue == null)
                throw new ArgumentOutOfRangeException("name");
            if (_generalSettings.ContainsKey(name))
            {
                var item = _generalSettings[name];
                // Decryption happens on every read, because the stored form stays encrypted.
                return decrypt ? Crypt.QuickDecrypt(item.Item1) : item.Item1;
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets setting with [name] key (hover about property due to compiler bug (http://stackoverflow.com/questions/15113155/how-to-exclude-localizable-warnings-in-c-sharp-in-visual-studio)) 
        /// </summary>
        public void SetGeneralValue([System.ComponentModel.Localizable(false)] string name, string value)
        {
            SetGeneralValue(name, value, false);
        }

        /// <summary>
        /// Sets setting with [name] key (hover about property due to compiler bug (http://stackoverflow.com/questions/15113155/how-to-exclude-localizable-warnings-in-c-sharp-in-visual-studio)) 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="encrypt"></param>
        public void SetGeneralValue([System.ComponentModel.Localizable(false)] string name, string value, bool encrypt)
        {
            if (encrypt)
                value = SettingsProvider.RemoveEncryptedSettingValues ? string.Empty : Crypt.QuickEncrypt(value);
            if (_generalSettings.ContainsKey(name))
                _generalSettings[name] = new Tuple<string, ConfigurationPropertyAttribute>(value, null);
            else
                _generalSettings.Add(name, new Tuple<string, ConfigurationPropertyAttribute>(value, null));
        }

        public void SetGeneralValue([System.ComponentModel.Localizable(false)] string name, string value, bool encrypt, ConfigurationPropertyAttribute attribute)
        {
            if (encrypt)
                value = SettingsProvider.RemoveEncryptedSettingValues ? string.Empty : Crypt.QuickEncrypt(value);
            var tuple = new Tuple<string, ConfigurationPropertyAttribute>(value, attribute);
            if (_generalSettings.ContainsKey(name))
                _generalSettings[name] = tuple;
            else
                _generalSettings.Add(name, tuple);
        }


        /// <summary>
        /// Removes an entry from settigns collection and xml-element
        /// </summary>
        /// <param name="name">Name if general section entry</param>
        public void RemoveGeneralValue([System.ComponentModel.Localizable(false)] string name)
        {
            // _generalSettings is readonly and initialized, so this check never fires.
            if (_generalSettings == null)
                return;
            try
            {
                // The entry is removed both from the in-memory map and from the loaded XML, so it
                // is not read back from XmlElement.
                if (_generalSettings.ContainsKey(name))
                    _generalSettings.Remove(name);
                //Also remove entry from configuration set (primary usage)
                if (XmlElement.Element("General") != null &&
                    XmlElement.Element("General").Element(name) != null)
                    XmlElement.Element("General").Element(name).Remove();
            }
            catch { }
        }

        /// <summary>
        /// Returns a collection of complex typed entries from xml-structure.
        /// Type must have a default ctor
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public List<T> GetValueList<T>([System.ComponentModel.Localizable(false)] string name)
        {
            if (!_objectSettings.ContainsKey(name))
                return null;

            var xContainer = _objectSettings[name];
            if (xContainer == null)
                return null;

            // Only containers carrying a Type attribute, as written by SetValueList, are read. The
            // cast throws if the container is not an XElement.
            if (((XElement)xContainer).Attribute("Type") == null)
                return null;

            var tList = new List<T>();

            var query = from el in xContainer.Elements() select el;
            foreach (var el in query)
            {
                // T needs a public parameterless constructor, otherwise this throws out of the
                // method.
                var t = (T)Activator.CreateInstance(typeof(T));
                foreach (var pi in t.GetType().GetProperties())
                {
                    try
                    {
                        var attrib = el.Attribute(pi.Name);
                        var converter = System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType);

                        // A missing attribute is converted from "", so absent fields fail per
                        // property and are only logged, leaving their default value. The values are
                        // read in the invariant format that SetValueList writes.
                        var valueToSet = converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, attrib != null ? attrib.Value : string.Empty);
                        pi.SetValue(t, valueToSet, null);
                    }
                    catch (Exception ex)
                    {
                        // A failing property is logged and skipped. The item is still added,
                        // partially filled.
                        Log.Error("Error loading ValuesList() " + ex.Message, ex);
                    }
                }
                tList.Add(t);
            }
            return tList;
        }

        public void SetValueList<T>([System.ComponentModel.Localizable(false)] string name, List<T> list)
        {
            XContainer xContainer;
            if (!_objectSettings.ContainsKey(name))
            {
                var xe = new XElement("Object");
                xe.SetAttributeValue("Name", name);
                // The Type attribute is written only on first creation. A later call with another
                // T keeps the old type name.
                xe.SetAttributeValue("Type", typeof(T).FullName);
                xContainer = xe;

                _objectSettings.Add(name, xContainer);
            }
            else
                xContainer = _objectSettings[name];

            // Existing items are replaced wholesale. A null list throws after the old items have
            // already been removed.
            xContainer.RemoveNodes();
            foreach (var t in list)
            {
                var xItem = new XElement("Item");
                foreach (var pi in typeof(T).GetProperties())
                    xItem.SetAttributeValue(pi.Name, pi.GetValue(t, null));
                xContainer.Add(xItem);
            }
        }

        private ISetting CreateSetting(
            [System.ComponentModel.Localizable(false)] string groupName,
            [System.ComponentModel.Localizable(false)] string fieldName,
            object value)
        {
            // A string value is wrapped in a SimpleType named after the field, and its type
            // becomes Simple.
            var settingType = value as IComplexSetting;
            if (value is string)
                value = new SettingTypes.SimpleType() { Name = fieldName, Value = (string)value };
            return new Setting
            {
                GroupName = groupName,
                Name = fieldName,
                Type = settingType != null ? settingType.SettingType : SettingsType.Simple,
                Value = value
            };
        }
    }
}
