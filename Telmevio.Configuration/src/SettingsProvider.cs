/*
 * Loads an XML settings document into dictionaries of global values, global object lists and named
 * configurations, and writes edits back into the same in-memory XML tree before saving it. The
 * constructor loads the file and rejects it unless a Configurations element carries the current
 * product name. It then fills the global dictionaries and builds one Configuration per
 * configuration element, and each Configuration keeps a reference to its own live XElement.
 * StoreGlobalConfiguration and StoreConfiguration copy dictionary contents into that tree, and
 * StoreConfigurations saves the file with a timestamped backup that is deleted once the save
 * succeeds. Create, delete, rename, copy and move edit the tree directly and then save, while
 * static helpers read one value, create an empty file or validate a file without an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Telmevio.Common;
using Telmevio.Docuware;
using log4net;

namespace Telmevio.Configuration
{
    public class SettingsProvider
    {
        /// <summary>
        /// The logger is named "Extended:" followed by the full type name, because the declaring
        /// type of the static initializer is this class. That gives
        /// "Extended:Telmevio.Configuration.SettingsProvider". The field is protected, so
        /// subclasses log through the same logger.
        /// </summary>
        protected static readonly ILog Log =
            LogManager.GetLogger("Extended:" + MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// This flag is static, so it is shared by every instance. RemoveEncryptedValues sets it
        /// only for the length of one StoreConfigurations call.
        /// </summary>
        public static bool RemoveEncryptedSettingValues = false;


        /// <summary>
        /// This is the root element of the loaded document. Every edit changes this tree in memory,
        /// and nothing reaches disk until one of the save calls writes it.
        /// </summary>
        XElement xmlFile;
        string _productName = "";
        /// <summary>
        /// The regex is built on the first call to CleanInvalidXmlCharacters and reused after that.
        /// </summary>
        static Regex _invalidXmlCharsRegex;

        private readonly string _settingsFilePath = "";
        private int _currentSettingsFileVersion = 1;
        /// <summary>
        /// Maps the local name of each child of GlobalConfigurations/General to its text.
        /// StoreGlobalConfiguration writes these entries back as elements.
        /// </summary>
        private Dictionary<string, string> _globalConfigurations = new Dictionary<string, string>();
        /// <summary>
        /// Maps the Name attribute of each child of GlobalConfigurations/Objects to that element
        /// itself, not to a copy.
        /// </summary>
        private Dictionary<string, XContainer> _globalObjectSettings = new Dictionary<string, XContainer>();
        /// <summary>
        /// Keyed by configuration name. The create method adds to this map, but delete, rename,
        /// copy and move change only the XML, so after those calls the map and the tree can differ
        /// until InitializeSettingProvider runs again.
        /// </summary>
        private Dictionary<string, Configuration> _configurations = new Dictionary<string, Configuration>();


        public SettingsProvider() : this(GetSettingsFilePath())
        {
        }


        /// <summary>
        /// A null or whitespace path falls back to GetSettingsFilePath. The whole file is then
        /// loaded, validated and parsed right away, so a missing or invalid file makes construction
        /// throw.
        /// </summary>
        public SettingsProvider(string settingsFilePath)
        {
            _settingsFilePath = string.IsNullOrWhiteSpace(settingsFilePath) ? GetSettingsFilePath() : settingsFilePath;
            InitializeSettingProvider();
        }

        public string SettingsFilePath
        {
            get => _settingsFilePath;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy. Changes made through it are written to
        /// XML on the next StoreGlobalConfiguration, which runs inside both store methods.
        /// </summary>
        public Dictionary<string, string> GlobalConfigurations
        {
            get { return _globalConfigurations; }
        }

        public Dictionary<string, XContainer> GlobalObjectSettings
        {
            get { return _globalObjectSettings; }
        }

        public Dictionary<string, Configuration> Configurations
        {
            get { return _configurations; }
        }

        /// <summary>
        /// This is the version read at load time. SetVersion changes only the XML attribute and
        /// does not update this value.
        /// </summary>
        public int Version
        {
            get { return _currentSettingsFileVersion; }
        }


        /// <summary>
        /// Writes one configuration's dictionaries into its XElement, which also changes xmlFile
        /// because the element is part of that tree. It can then save, either to the main file or
        /// to a separate single-configuration file. The global values are written first. An unknown
        /// name throws only after that write, so the globals are already updated in memory.
        /// </summary>
        public void StoreConfiguration(string configurationName, bool saveToFile = true, string fileName = null,
            int fileVersion = 1)
        {
            Log.DebugFormat("StoreConfiguration for {0}", configurationName);
            StoreGlobalConfiguration();
            if (!_configurations.ContainsKey(configurationName))
            {
                Log.Error("The configuration \"" + configurationName + "\" does not exists.");
                throw new Exception("The configuration \"" + configurationName + "\" does not exists.");
            }

            Configuration currentConfiguration = _configurations[configurationName];
            var generalSettingElement = currentConfiguration.XmlElement.Element("General");
            if (generalSettingElement == null)
            {
                Log.Debug("Creating General-Settings-Element");
                generalSettingElement = new XElement("General");
                currentConfiguration.XmlElement.Add(generalSettingElement);
            }

            foreach (var kvp in currentConfiguration.GeneralSettings)
            {
                Log.DebugFormat("SetElementValue for setting {0} = {1}", kvp.Key, kvp.Value.Item1);
                // SetElementValue creates, updates or removes the child. A null value removes it,
                // and that is why the next check looks the element up again before adding the
                // attribute.
                generalSettingElement.SetElementValue(kvp.Key, kvp.Value.Item1);
                if (kvp.Value.Item2 != null && generalSettingElement.Element(kvp.Key) != null)
                {
                    Log.DebugFormat("Adding LinkedCategory-Attribute: {0}", kvp.Value.Item2.LinkedToConfigurationCategory);
                    generalSettingElement.Element(kvp.Key)
                        .SetAttributeValue("LinkedCategory", kvp.Value.Item2.LinkedToConfigurationCategory);
                }
            }

            Log.Debug("Store Object Settings (currently no more logging)");
            XElement objectContainer = currentConfiguration.XmlElement.Element("Objects");
            if (objectContainer == null)
            {
                objectContainer = new XElement("Objects");
                currentConfiguration.XmlElement.Add(objectContainer);
            }

            // RemoveAll also drops the container's attributes. Detached children have no parent,
            // so re-adding the same instances keeps ObjectSettings pointing at nodes inside the
            // document. A parented element would be copied by Add instead.
            objectContainer.RemoveAll();
            foreach (var kvp in currentConfiguration.ObjectSettings)
            {
                objectContainer.Add(kvp.Value);
            }

            Log.Debug("Store Settings (currently no more logging)");
            foreach (KeyValuePair<string, List<ISetting>> settingsEntry in currentConfiguration.Settings)
            {
                // Reuses the first Settings group whose Name matches and creates one if none
                // matches. Groups that are found but have no entry in the dictionary are removed
                // further down.
                var elements =
                    currentConfiguration.XmlElement.Elements("Settings")
                        .Where(el => el.Attribute("Name").Value == settingsEntry.Key);
                XElement xSetting;
                if (elements.Any())
                    xSetting = elements.First();
                else
                {
                    xSetting = new XElement("Settings");
                    xSetting.SetAttributeValue("Name", settingsEntry.Key);
                    currentConfiguration.XmlElement.Add(xSetting);
                }

                foreach (var setting in settingsEntry.Value)
                {
                    var settings =
                        xSetting.Elements("Setting")
                            .Where(el => el.Attribute("Name").Value == setting.Name);
                    XElement xSimpleSetting;
                    if (settings.Any())
                        xSimpleSetting = settings.First();
                    else
                    {
                        xSimpleSetting = new XElement("Setting");
                        xSimpleSetting.SetAttributeValue("Name", setting.Name);
                        xSimpleSetting.SetAttributeValue("Type", setting.Type);
                        xSimpleSetting.SetAttributeValue("Value", string.Empty);
                        xSetting.Add(xSimpleSetting);
                    }

                    // The Type is rewritten even on an existing element, so changing a setting's
                    // type in memory replaces the stored type.
                    xSimpleSetting.SetAttributeValue("Type", setting.Type);
                    if (setting.Type == SettingsType.Simple)
                    {
                        // The cast requires a Simple setting's Value to be a SimpleType. Any other
                        // object type throws InvalidCastException here.
                        xSimpleSetting.SetAttributeValue("Value",
                            ((SettingTypes.SimpleType) setting.Value).Value);
                    }
                    else
                    {
                        // RemoveNodes keeps the Name, Type and Value attributes and replaces only
                        // the child content. Leaf elements without attributes go through
                        // SetElementValue, so several leaves with the same name keep only the last
                        // value.
                        xSimpleSetting.RemoveNodes();
                        var xElements = setting.GetXml();
                        if (xElements != null)
                        {
                            foreach (var xe in xElements)
                                if (xe.HasElements || xe.HasAttributes)
                                {
                                    xSimpleSetting.Add(xe);
                                }
                                else
                                    xSimpleSetting.SetElementValue(xe.Name, xe.Value);
                        }
                    }
                }
            }

            // Drops every Settings group element whose Name is no longer a key in the Settings
            // dictionary. For example, if groups A and B are in the XML and the dictionary holds
            // only A, then B is removed.
            currentConfiguration.XmlElement.Elements("Settings")
                .Where(e => !currentConfiguration.Settings.ContainsKey(e.Attribute("Name").Value))
                .Remove();


            if (saveToFile)
            {
                try
                {
                    if (fileName != null)
                    {
                        // This branch exports the configuration to a separate file. The empty file
                        // is written first with a placeholder configuration of the same name and
                        // the requested version, so the product and version attributes are
                        // correct.
                        CreateEmptyConfigurationFile(fileName, configurationName, fileVersion);
                        XElement myConfiguration =
                            xmlFile.Element("Configurations").Elements("Configuration")
                                .Single(e => e.Attribute("Name").Value == configurationName);
                        XElement globals = xmlFile.Element("GlobalConfigurations");
                        // The copy constructors detach the copies from xmlFile, so the export
                        // leaves the main document unchanged.
                        XElement newConfiguration = new XElement(myConfiguration);
                        newConfiguration.SetAttributeValue("Name", configurationName);
                        XElement newGlobals = new XElement(globals);
                        XElement newConfigurationFile = XElement.Load(fileName);
                        // This removes the placeholder configuration. The globals are then
                        // appended after the Configurations element, and the copied configuration
                        // becomes its only child.
                        newConfigurationFile.Element("Configurations").Elements().First().Remove();
                        newConfigurationFile.Add(newGlobals);
                        newConfigurationFile.Element("Configurations").Add(newConfiguration);
                        newConfigurationFile.Save(fileName);
                    }
                    else
                    {
                        // The backup name is the settings path plus a 14-digit timestamp with
                        // one-second resolution. If Save throws, the delete is skipped and the
                        // backup stays next to the file.
                        var backupPath = _settingsFilePath + "." + DateTime.Now.ToString("yyyyMMddHHmmss");
                        File.Copy(_settingsFilePath, backupPath);
                        xmlFile.Save(_settingsFilePath);
                        File.Delete(backupPath);
                    }
                }
                catch (Exception e)
                {
                    Log.Error("Error saving configuration xml file", e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Writes the globals and every configuration in the dictionary into the tree without
        /// saving each one, then saves the whole document once. The same backup, save and delete
        /// sequence as in StoreConfiguration protects the file.
        /// </summary>
        public void StoreConfigurations()
        {
            Log.Debug("Call StoreGlobalConfiguration()");
            StoreGlobalConfiguration();
            foreach (string configurationName in _configurations.Keys)
            {
                Log.DebugFormat("Call StoreConfiguration(string, false) for {0}", configurationName);
                StoreConfiguration(configurationName, false);
            }

            try
            {
                var backupPath = _settingsFilePath + "." + DateTime.Now.ToString("yyyyMMddHHmmss");
                File.Copy(_settingsFilePath, backupPath);
                xmlFile.Save(_settingsFilePath);
                File.Delete(backupPath);
            }
            catch (Exception e)
            {
                Log.Error("Error saving configuration xml file", e);
                throw;
            }
        }

        public void CreateConfiguration(string name)
        {
            CreateConfiguration(name, null);
        }

        /// <summary>
        /// A duplicate name makes Dictionary.Add throw before the element is added to the XML. The
        /// empty StringRessources and General children are created because GetConfigurations needs
        /// both to read the configuration again.
        /// </summary>
        public void CreateConfiguration(string name, string category)
        {
            XElement element = new XElement("Configuration");
            element.SetAttributeValue("Name", name);
            if (!string.IsNullOrWhiteSpace(category))
                element.SetAttributeValue("Category", category);
            element.SetElementValue("StringRessources", string.Empty);
            element.SetElementValue("General", string.Empty);

            // The Configuration receives the same element that is added to the tree below, so
            // later StoreConfiguration calls write into the document.
            Configuration c = new Configuration();
            c.SettingsProvider = this;
            c.XmlElement = element;
            c.Name = name;
            if (!string.IsNullOrWhiteSpace(category))
                c.Category = category;

            _configurations.Add(name, c);
            xmlFile.Element("Configurations").Add(element);

            // The new element is written to the file with the other configurations.
            StoreConfigurations();
        }

        /// <summary>
        /// Removes every configuration element with this name and saves. The dictionary entry
        /// stays, and its XmlElement is now detached from the document. Any exception, including
        /// one from the save, is swallowed.
        /// </summary>
        public void DeleteConfiguration(string name)
        {
            try
            {
                xmlFile.Element("Configurations").Elements("Configuration")
                    .Where(e => e.Attribute("Name").Value == name).Remove();
                StoreConfigurations();
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// Same as the overload above, but an element is removed only if its Category also matches.
        /// A null category matches elements that have no Category attribute, because the string
        /// cast of a missing attribute gives null.
        /// </summary>
        public void DeleteConfiguration(string name, string category)
        {
            try
            {
                xmlFile.Element("Configurations").Elements("Configuration")
                    .Where(e => e.Attribute("Name").Value == name && (string) e.Attribute("Category") == category).Remove();
                StoreConfigurations();
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// Only the Name attribute changes. Single throws when no element or more than one element
        /// has this name, and that exception is swallowed together with any save error.
        /// </summary>
        public void RenameConfiguration(string name, string newName)
        {
            try
            {
                xmlFile.Element("Configurations").Elements("Configuration")
                    .Single(e => e.Attribute("Name").Value == name).SetAttributeValue("Name", newName);
                StoreConfigurations();
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// This overload lets exceptions propagate, so an unknown or duplicated name throws from
        /// Single. It saves directly with xmlFile.Save, without StoreConfigurations and without a
        /// backup.
        /// </summary>
        public void RenameConfiguration(string name, string newName, string category, bool checkLinks)
        {
            xmlFile.Element("Configurations").Elements("Configuration")
                .Single(e => e.Attribute("Name").Value == name).SetAttributeValue("Name", newName);

            // Finds General settings in any configuration that link to a configuration of the
            // given category by the old name. For example, with category "Profile" and name "A",
            // an element with LinkedCategory="Profile" and text "A" gets the text newName.
            var generalLinkedSettings =
                from el in
                    xmlFile.Descendants("Configurations")
                        .Descendants("Configuration")
                        .Descendants("General")
                        .Elements()
                where el.Attribute("LinkedCategory") != null && el.Attribute("LinkedCategory").Value == category &&
                      el.Value == name
                select el;
            foreach (var el in generalLinkedSettings)
                el.SetValue(newName);
            xmlFile.Save(_settingsFilePath);
        }

        /// <summary>
        /// Deep-copies the element under a new name and appends it last. Nothing checks that
        /// newName is unused, so a duplicate would later make the Single lookups throw and would
        /// make GetConfigurations throw on reload. Errors are logged and not rethrown.
        /// </summary>
        public void CopyConfiguration(string name, string newName)
        {
            try
            {
                var cfg = xmlFile.Element("Configurations").Elements("Configuration")
                    .Single(e => e.Attribute("Name").Value == name);
                var newCfg = new XElement(cfg);
                newCfg.SetAttributeValue("Name", newName);
                xmlFile.Element("Configurations").Add(newCfg);
                StoreConfigurations();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error while cloning the configuration {0} to {1}", name, newName), ex);
            }
        }

        /// <summary>
        /// Reorders configuration elements. With A, B, C in that order, MoveConfiguration("C", "A")
        /// gives A, C, B, and MoveConfiguration("B", null) gives B, A, C. Errors are swallowed.
        /// </summary>
        public void MoveConfiguration(string name, string insertAfterName)
        {
            try
            {
                XElement xe =
                    xmlFile.Element("Configurations").Elements("Configuration")
                        .Single(e => e.Attribute("Name").Value == name);
                XElement target = null;
                // The target is found before the removal, so an unknown insertAfterName, or the
                // moved configuration's own name, throws while the configuration is still in place.
                if (!string.IsNullOrWhiteSpace(insertAfterName))
                    target =
                        xmlFile.Element("Configurations").Elements("Configuration")
                            .Single(e => e.Attribute("Name").Value == insertAfterName && e != xe);
                xe.Remove();
                if (string.IsNullOrWhiteSpace(insertAfterName))
                {
                    target = xmlFile.Element("Configurations");
                    // AddFirst on the Configurations element puts the configuration before all its
                    // siblings.
                    target.AddFirst(xe);
                }
                else
                {
                    target.AddAfterSelf(xe);
                }

                StoreConfigurations();
            }
            catch
            {
                //do nothing
            }
        }

        /// <summary>
        /// The finally block resets the static flag even when saving throws, so later stores run
        /// with it off again.
        /// </summary>
        public void RemoveEncryptedValues()
        {
            try
            {
                RemoveEncryptedSettingValues = true;
                StoreConfigurations();
            }
            finally
            {
                RemoveEncryptedSettingValues = false;
            }
        }

        /// <summary>
        /// Only the in-memory attribute changes. It reaches disk with the next save.
        /// </summary>
        public void SetVersion(int version)
        {
            xmlFile.Element("Configurations").SetAttributeValue("version", version);
        }

        /// <summary>
        /// The text includes unsaved in-memory changes, not just what is on disk.
        /// </summary>
        public string GetAsXml()
        {
            return xmlFile.ToString();
        }

        /// <summary>
        /// Reads one General value straight from a file, without creating an instance or validating
        /// the product. It reads from the globals, from the named configuration, or from the first
        /// configuration when no name is given. Any failure returns default(T): a missing file,
        /// element or match, or a failed conversion. For example, "42" read as int gives 42, while
        /// "abc" read as int throws FormatException and gives 0.
        /// </summary>
        public static T QuickGetSetting<T>(string file, string name, string config = "", bool fromGlobals = false)
        {
            XElement xf;
            try
            {
                xf = XElement.Load(file);
                if (fromGlobals)
                {
                    var result =
                        xf.Element("GlobalConfigurations")
                            .Element("General")
                            .Element(name)
                            .Value;
                    return (T) Convert.ChangeType(result, typeof(T));
                }
                if (!string.IsNullOrWhiteSpace(config))
                {
                    var result =
                        xf.Element("Configurations")
                            .Elements("Configuration")
                            .Single(e => e.Attribute("Name").Value == config)
                            .Element("General")
                            .Element(name)
                            .Value;
                    return (T) Convert.ChangeType(result, typeof(T));
                }
                else
                {
                    var result = xf.Element("Configurations")
                        .Elements("Configuration")
                        .First().Element("General")
                        .Element(name)
                        .Value;
                    return (T) Convert.ChangeType(result, typeof(T));
                }
            }
            catch
            {
                return default(T);
            }
        }


        /// <summary>
        /// Public, so calling it again reloads everything from disk and clears the dictionaries,
        /// which discards unsaved edits. The product name must be read before ValidateSettings,
        /// which compares against it. Globals are loaded before configurations.
        /// </summary>
        public void InitializeSettingProvider()
        {
            _productName = Utils.GetProductName();
            xmlFile = XElement.Load(_settingsFilePath);
            // Strips ".0" before parsing, so a version of "2.0" becomes "2" and parses as 2. A
            // version of "3" parses as is.
            _currentSettingsFileVersion =
                Convert.ToInt32(
                    xmlFile.Element("Configurations").Attribute("version").Value.Replace(".0", string.Empty));

            if (!ValidateSettings())
                throw new InvalidOperationException("Invalid configuration.");
            GetGlobalConfigurations();
            GetConfigurations();
        }

        /// <summary>
        /// True when at least one direct Configurations child of the root has a product attribute
        /// equal to the product name read at initialization.
        /// </summary>
        public bool ValidateSettings()
        {
            var o = xmlFile.Elements("Configurations").Where(el => el.Attribute("product").Value == _productName);
            return (o.Count() == 0) ? false : true;
        }

        private void GetGlobalConfigurations()
        {
            if (_globalConfigurations == null)
                _globalConfigurations = new Dictionary<string, string>();
            _globalConfigurations.Clear();
            if (_globalObjectSettings == null)
                _globalObjectSettings = new Dictionary<string, XContainer>();
            _globalObjectSettings.Clear();

            var configurationElements =
                xmlFile.Elements("GlobalConfigurations").Select(el => el).FirstOrDefault();
            if (configurationElements == null) return;
            if (configurationElements.Element("General") != null)
            {
                var generalSettingElements =
                    configurationElements.Element("General").Elements().Select(el => el);
                foreach (var element in generalSettingElements)
                {
                    var key = element.Name.LocalName;
                    // When a name appears twice under General, the first occurrence wins and later
                    // ones are ignored.
                    if (!_globalConfigurations.ContainsKey(key))
                        _globalConfigurations.Add(key, element.Value);
                }
            }

            if (configurationElements.Element("Objects") != null)
            {
                var objectSettingElements =
                    configurationElements.Element("Objects").Elements().Select(el => el);
                foreach (var element in objectSettingElements)
                {
                    // Dictionary.Add throws on a second object with the same Name, which fails
                    // initialization.
                    _globalObjectSettings.Add(element.Attribute("Name").Value, element);
                }
            }
        }

        /// <summary>
        /// Every direct child of Configurations becomes a Configuration, whatever its element name.
        /// Each one must have a Name attribute and StringRessources and General children, otherwise
        /// Elements() is called on null and throws. CreateConfiguration and
        /// CreateEmptyConfigurationFile always write both children.
        /// </summary>
        private void GetConfigurations()
        {
            _configurations.Clear();
            var configurationElements =
                from el in xmlFile.Elements("Configurations")
                select el;

            foreach (var configurationElement in configurationElements.Elements())
            {
                Configuration c = new Configuration();
                c.SettingsProvider = this;
                c.XmlElement = configurationElement;
                var n = configurationElement.Attribute("Name").Value;
                c.Name = n;
                var catAtt = configurationElement.Attribute("Category");
                if (catAtt != null) c.Category = catAtt.Value;

                var stringRessourceElemnts =
                    from el in configurationElement.Element("StringRessources").Elements()
                    select el;
                foreach (var ressource in stringRessourceElemnts)
                {
                    c.StringRessources.Add(ressource.Attribute("Name").Value,
                        ressource.Value);
                }


                var generalSettingElements =
                    from el in configurationElement.Element("General").Elements()
                    select el;
                foreach (var genSetting in generalSettingElements)
                {
                    // Each value is stored with a null attribute part, so a LinkedCategory
                    // attribute in the file is not kept here. StoreConfiguration adds that
                    // attribute only when Item2 has been set.
                    c.GeneralSettings.Add(genSetting.Name.ToString(),
                        new Tuple<string, ConfigurationPropertyAttribute>(genSetting.Value, null));
                }

                if (configurationElement.Element("Objects") != null)
                {
                    var objectSettingElements =
                        from el in configurationElement.Element("Objects").Elements()
                        select el;
                    foreach (var element in objectSettingElements)
                    {
                        c.ObjectSettings.Add(element.Attribute("Name").Value,
                                    element);
                    }
                }

                var settingElements =
                    from el in configurationElement.Elements("Settings")
                    select el;
                foreach (var settingElement in settingElements)
                {
                    var configurationSettings = new List<ISetting>();
                    var individualSettingElements =
                        from el in settingElement.Elements()
                        select el;
                    foreach (XElement individualSetting in individualSettingElements)
                    {
                        // A Setting without a Type attribute is treated as Simple.
                        var settingTypeContainer = individualSetting.Attribute("Type") ??
                                                   new XAttribute("Type", "Simple");
                        Setting cs = new Setting();
                        cs.Name = individualSetting.Attribute("Name").Value;
                        cs.GroupName = settingElement.Attribute("Name").Value;
                        cs.Type = settingTypeContainer.Value.ToEnumValue<SettingsType>();

                        object value = null;
                        switch (settingTypeContainer.Value.ToEnumValue<SettingsType>())
                        {
                            case SettingsType.Simple:
                                value = CreateSimpleType(individualSetting);
                                break;
                            case SettingsType.Sql:
                                value = CreateSqlType(individualSetting);
                                break;
                            case SettingsType.DocuwareSearch:
                                value = CreateDocuwareSearchType(individualSetting);
                                break;
                            case SettingsType.DocuwareMetadataUpdate:
                                value = CreateDocuwareMetadataUpdateType(individualSetting);
                                break;
                            case SettingsType.Annotation:
                                value = CreateAnnotationType(individualSetting);
                                break;
                            case SettingsType.Barcode:
                                value = CreateBarcodeType(individualSetting);
                                break;
                            case SettingsType.File:
                                value = CreateFileType(individualSetting);
                                break;
                            case SettingsType.Ocr:
                                value = CreateOcrType(individualSetting);
                                break;
                        }
                        // A type value the switch does not cover leaves value null, and the
                        // Setting keeps its default Value.
                        if (value != null)
                            cs.Value = value;

                        configurationSettings.Add(cs);
                    }

                    // Duplicate Settings group names, or duplicate configuration names at the Add
                    // below, throw ArgumentException and stop initialization.
                    c.Settings.Add(settingElement.Attribute("Name").Value, configurationSettings);
                }

                _configurations.Add(n, c);
            }
        }

        /// <summary>
        /// Copies the global dictionaries into the tree, creating GlobalConfigurations and General
        /// as first children when they are missing. It only sets values that are in the dictionary,
        /// and a null value removes its element. It never saves the file by itself.
        /// </summary>
        private void StoreGlobalConfiguration()
        {
            XElement globalConfigurationElement = xmlFile.Element("GlobalConfigurations");
            if (globalConfigurationElement == null)
            {
                globalConfigurationElement = new XElement("GlobalConfigurations");
                xmlFile.AddFirst(globalConfigurationElement);
            }

            XElement generalSettingElement = globalConfigurationElement.Element("General");
            if (generalSettingElement == null)
            {
                generalSettingElement = new XElement("General");
                globalConfigurationElement.AddFirst(generalSettingElement);
            }

            foreach (var kvp in _globalConfigurations)
            {
                generalSettingElement.SetElementValue(kvp.Key, _globalConfigurations[kvp.Key]);
            }

            XElement objectContainer = globalConfigurationElement.Element("Objects");
            if (objectContainer == null)
            {
                objectContainer = new XElement("Objects");
                globalConfigurationElement.Add(objectContainer);
            }

            // As in StoreConfiguration, the container is emptied and the same object elements are
            // re-added, which also adds any new ones from SetValueList.
            objectContainer.RemoveAll();
            foreach (var kvp in GlobalObjectSettings)
            {
                objectContainer.Add(kvp.Value);
            }
        }

        /// <summary>
        /// A missing DocuwareFileCabinet element leaves Guid.Empty, while a malformed one makes
        /// Guid.Parse throw. The Fields element is required, and each field needs Name and Value
        /// attributes.
        /// </summary>
        private SettingTypes.DocuwareMetadataUpdateType CreateDocuwareMetadataUpdateType(XElement settingElement)
        {
            SettingTypes.DocuwareMetadataUpdateType cs = new SettingTypes.DocuwareMetadataUpdateType();
            cs.FileCabinetGuid = Guid.Empty;
            if (settingElement.Element("DocuwareFileCabinet") != null)
                cs.FileCabinetGuid = Guid.Parse(settingElement.Element("DocuwareFileCabinet").Value);
            var xmlDwFields = from el in settingElement.Element("Fields").Elements()
                select el;

            var mc = new MetadataCollection();
            foreach (var xmlDwField in xmlDwFields)
            {
                mc.SetValue(xmlDwField.Attribute("Name").Value, xmlDwField.Attribute("Value").Value, true);
            }
            
            cs.MetadataCollection = mc;
            return cs;
        }

        private SettingTypes.DocuwareSearchType CreateDocuwareSearchType(XElement settingElement)
        {
            SettingTypes.DocuwareSearchType cs = new SettingTypes.DocuwareSearchType();
            cs.FileCabinetGuid = Guid.Empty;
            if (settingElement.Element("DocuwareFileCabinet") != null)
                cs.FileCabinetGuid = Guid.Parse(settingElement.Element("DocuwareFileCabinet").Value);
            // Operator and Fields are required here, so a search setting without either throws
            // NullReferenceException.
            cs.SearchOperator = settingElement.Element("Operator").Value;
            var xmlDwFields = from el in settingElement.Element("Fields").Elements()
                            select el;

            var mc = new MetadataCollection();
            foreach (var xmlDwField in xmlDwFields)
            {
                mc.SetValue(xmlDwField.Attribute("Name").Value, xmlDwField.Attribute("Value").Value, true);
            }
            
            cs.SearchCriteria = mc;
            return cs;
        }

        private SettingTypes.SqlType CreateSqlType(XElement settingElement)
        {
            SettingTypes.SqlType sql = new SettingTypes.SqlType();
            // The connection string element is optional and gives an empty string when absent.
            // DatabaseType and Query are required.
            sql.ConnectionString = GetStringRessourceValue(settingElement.Element("ConnectionString"));
            sql.DatabaseType = settingElement.Element("DatabaseType").Value;
            sql.Query = settingElement.Element("Query").Value;
            return sql;
        }

        private SettingTypes.SimpleType CreateSimpleType(XElement settingElement)
        {
            SettingTypes.SimpleType st = new SettingTypes.SimpleType();
            st.Name = settingElement.Name.ToString();
            // The Value attribute takes precedence, and the element's inner text is used only when
            // the attribute is absent.
            st.Value = settingElement.Attribute("Value") != null
                ? settingElement.Attribute("Value").Value
                : settingElement.Value;
            return st;
        }

        private SettingTypes.AnnotationType CreateAnnotationType(XElement settingElement)
        {
            SettingTypes.AnnotationType at = new SettingTypes.AnnotationType();
            var xmlPostion = settingElement.Element("Position");
            // A missing Position gives "0;0" and a missing Pages gives "0", both marked as not
            // predefined. If the element is present, it must have a Type attribute, and only the
            // exact text "Predefined" counts as predefined.
            if (xmlPostion == null)
            {
                at.Position = "0;0";
                at.IsPredefinedPosition = false;
            }
            else
            {
                at.Position = xmlPostion.Value;
                at.IsPredefinedPosition = xmlPostion.Attribute("Type").Value == "Predefined" ? true : false;
            }

            var xmlPages = settingElement.Element("Pages");
            if (xmlPages == null)
            {
                at.Pages = "0";
                at.IsPredefinedPages = false;
            }
            else
            {
                at.Pages = xmlPages.Value;
                at.IsPredefinedPages = xmlPages.Attribute("Type").Value == "Predefined" ? true : false;
            }

            // Content with its Type attribute, Size and MaintainAspectRatio are required.
            at.Content = settingElement.Element("Content").Value;
            at.ContentType = settingElement.Element("Content").Attribute("Type").Value;
            at.Size = settingElement.Element("Size").Value;
            at.MaintainAspectRatio = settingElement.Element("MaintainAspectRatio").Value;

            return at;
        }

        private SettingTypes.BarcodeType CreateBarcodeType(XElement settingElement)
        {
            // MergeValue is the only optional child. When it is absent or empty, the string
            // "False" is converted instead.
            var mergeXml = settingElement.Element("MergeValue")?.Value;
            if (string.IsNullOrEmpty(mergeXml))
                mergeXml = "False";
            SettingTypes.BarcodeType bt = new SettingTypes.BarcodeType();
            // Every other child listed below must exist, or reading its Value throws.
            bt.CodeType = settingElement.Element("CodeType").Value;
            bt.RecognitionRegion = settingElement.Element("RecognitionRegion").Value;
            bt.AdministrationRegion = settingElement.Element("AdministrationRegion").Value;
            bt.Orientation = settingElement.Element("Orientation").Value;
            bt.MinimumLength = settingElement.Element("MinimumLength").Value;
            bt.MaximumLength = settingElement.Element("MaximumLength").Value;
            bt.Prefix = settingElement.Element("Prefix").Value;
            bt.ErrorPrefix = settingElement.Element("ErrorPrefix").Value;
            bt.SplitValue = settingElement.Element("SplitValue").Value;
            bt.ValueDelimiter = settingElement.Element("ValueDelimiter").Value;
            bt.RemoveAtStart = settingElement.Element("RemoveAtStart").Value;
            bt.RemoveAtEnd = settingElement.Element("RemoveAtEnd").Value;
            bt.ValueExtraction = settingElement.Element("ValueExtraction").Value;
            bt.MergeValue = mergeXml.ToBoolean();
            return bt;
        }

        private SettingTypes.FileType CreateFileType(XElement settingElement)
        {
            // All five children are required.
            SettingTypes.FileType ft = new SettingTypes.FileType();
            ft.SplitValue = settingElement.Element("SplitValue").Value;
            ft.ValueDelimiter = settingElement.Element("ValueDelimiter").Value;
            ft.RemoveAtStart = settingElement.Element("RemoveAtStart").Value;
            ft.RemoveAtEnd = settingElement.Element("RemoveAtEnd").Value;
            ft.ValueExtraction = settingElement.Element("ValueExtraction").Value;
            return ft;
        }

        private SettingTypes.OcrType CreateOcrType(XElement settingElement)
        {
            // All thirteen children are required.
            SettingTypes.OcrType ocr = new SettingTypes.OcrType();
            ocr.Language = settingElement.Element("Language").Value;
            ocr.RecognitionRegion = settingElement.Element("RecognitionRegion").Value;
            ocr.ValidCharacters = settingElement.Element("ValidCharacters").Value;
            ocr.FilterRegex = settingElement.Element("FilterRegex").Value;
            ocr.MinimumLength = settingElement.Element("MinimumLength").Value;
            ocr.MaximumLength = settingElement.Element("MaximumLength").Value;
            ocr.StartsWith = settingElement.Element("StartsWith").Value;
            ocr.EndsWith = settingElement.Element("EndsWith").Value;
            ocr.RemoveAtStart = settingElement.Element("RemoveAtStart").Value;
            ocr.RemoveAtEnd = settingElement.Element("RemoveAtEnd").Value;
            ocr.SplitValue = settingElement.Element("SplitValue").Value;
            ocr.ValueDelimiter = settingElement.Element("ValueDelimiter").Value;
            ocr.ValueExtraction = settingElement.Element("ValueExtraction").Value;
            return ocr;
        }

        private string GetStringRessourceValue(XElement settingElement)
        {
            if (settingElement == null) return string.Empty;
            return settingElement.Value;
        }

        static public string CleanInvalidXmlCharacters(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return xml;

            if (_invalidXmlCharsRegex == null)
            {
                _invalidXmlCharsRegex = new Regex(@"[\x01-\x08\x0B\x0C\x0E-\x1F]", RegexOptions.Compiled);
            }

            return _invalidXmlCharsRegex.Replace(xml, string.Empty);
        }


        /// <summary>
        /// Turns the Item children of a global object into T instances, mapping each public
        /// property from the attribute of the same name. A missing attribute becomes an empty
        /// string. Because every property receives a string, a property of another type makes
        /// SetValue throw. T needs a parameterless constructor. The method returns null when the
        /// object is unknown or has no Type attribute.
        /// </summary>
        public List<T> GetValueList<T>(string name)
        {
            if (!_globalObjectSettings.ContainsKey(name)) return null;
            var objectContainer = _globalObjectSettings[name];
            if (objectContainer == null) return null;
            if (((XElement) objectContainer).Attribute("Type") == null) return null;

            var list = new List<T>();
            var objectEntries = from el in objectContainer.Elements() select el;
            foreach (var objectEntry in objectEntries)
            {
                var obj = (T) Activator.CreateInstance(typeof(T));
                foreach (PropertyInfo pi in obj.GetType().GetProperties())
                {
                    var att = objectEntry.Attribute(pi.Name);
                    pi.SetValue(obj, att != null ? att.Value : string.Empty, null);
                }
                list.Add(obj);
            }

            return list;
        }

        /// <summary>
        /// Replaces the child items of a named global object and creates the Object element, with
        /// its Type set to T's full name, when the name is new. A new element lives only in the
        /// dictionary until StoreGlobalConfiguration adds it to the tree. A null property value
        /// removes its attribute, and GetValueList then reads it back as an empty string.
        /// </summary>
        public void SetValueList<T>(string name, List<T> list)
        {
            XContainer objectContainer;
            if (_globalObjectSettings.ContainsKey(name))
                objectContainer = _globalObjectSettings[name];
            else
            {
                var objectElement = new XElement("Object");
                objectElement.SetAttributeValue("Name", name);
                objectElement.SetAttributeValue("Type", typeof(T).FullName);
                objectContainer = objectElement;
                _globalObjectSettings.Add(name, objectContainer);
            }

            objectContainer.RemoveNodes();
            foreach (T item in list)
            {
                var element = new XElement("Item");
                foreach (PropertyInfo pi in typeof(T).GetProperties())
                    element.SetAttributeValue(pi.Name, pi.GetValue(item, null));
                objectContainer.Add(element);
            }
        }

        /// <summary>
        /// A null defaultValue makes the key required: a missing name then throws
        /// ArgumentOutOfRangeException. A non-null default, including an empty string, is returned
        /// unchanged and is never decrypted.
        /// </summary>
        public string GetGlobalValue(string name, string defaultValue = null, bool decrypt = false)
        {
            if (!GlobalConfigurations.ContainsKey(name) && defaultValue == null)
                throw new ArgumentOutOfRangeException(nameof(name));
            if (GlobalConfigurations.ContainsKey(name))
            {
                var val = GlobalConfigurations[name];
                return decrypt ? Crypt.QuickDecrypt(val) : val;
            }
            else
                return defaultValue;
        }

        /// <summary>
        /// Only the dictionary changes. The value reaches XML on the next store call, and a null
        /// value then removes the element.
        /// </summary>
        public void SetGlobalValue(string name, string value, bool encrypt = false)
        {
            if (encrypt)
                value = Crypt.QuickEncrypt(value);
            if (GlobalConfigurations.ContainsKey(name))
                GlobalConfigurations[name] = value;
            else
                GlobalConfigurations.Add(name, value);
        }

        public void RemoveGlobalValue(string name)
        {
            if (GlobalConfigurations.ContainsKey(name))
                GlobalConfigurations.Remove(name);

            // Removing only the dictionary key would leave the element in the file, because
            // StoreGlobalConfiguration sets values that are in the dictionary and never deletes
            // elements.
            // A value that was never stored has no element to remove.
            xmlFile.Element("GlobalConfigurations")?.Element("General")?.Element(name)?.Remove();
        }

        public static string GetSettingsFilePath()
        {
            return string.Empty;
        }

        /// <summary>
        /// Overwrites the file with a minimal document: a ConfigurationRepository root, and under
        /// it a Configurations element with product and version attributes that holds one empty
        /// configuration. That is enough to pass validation and be read by GetConfigurations. An
        /// empty name falls back to the file name without its extension, so "Site.xml" gives
        /// "Site".
        /// </summary>
        public static void CreateEmptyConfigurationFile(string filename, string name = "", int version = 1)
        {
            if (String.IsNullOrEmpty(name))
                name = Path.GetFileNameWithoutExtension(filename);

            var FileElement = new XElement("ConfigurationRepository");

            var configurationElement = new XElement("Configuration");
            configurationElement.SetAttributeValue("Name", name);
            configurationElement.SetElementValue("StringRessources", string.Empty);
            configurationElement.SetElementValue("General", string.Empty);

            var configurationsElement = new XElement("Configurations");
            configurationsElement.SetAttributeValue("product", Utils.GetProductName());
            configurationsElement.SetAttributeValue("version", version);
            configurationsElement.Add(configurationElement);
            FileElement.Add(configurationsElement);
            FileElement.Save(filename);
        }

        /// <summary>
        /// Does the same product check as ValidateSettings on a freshly loaded file, without
        /// creating an instance.
        /// </summary>
        public static bool ValidateSettingsFile(string filename)
        {
            XElement x = XElement.Load(filename);
            var o = x.Elements("Configurations").Where(el => el.Attribute("product").Value == Utils.GetProductName());
            return (o.Count() == 0) ? false : true;
        }
    }
}
