/*
 * Copies values between an object's public properties that carry ConfigurationPropertyAttribute
 * and the string settings held by BaseConfiguration, finding those properties by reflection.
 * InitializeGeneralConfiguration reads a value for each writable tagged property from the global
 * or general store and converts it with the property type's TypeConverter.
 * SaveGeneralConfiguration does the reverse: it writes each readable tagged property as a string,
 * then asks the settings provider to store everything. A derived class must assign
 * BaseConfiguration before either method is called. The other methods list tagged properties for
 * logging or tests, or read one property by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using log4net;

namespace Telmevio.Configuration
{
    /// <summary>
    /// Base class for configuration class for [Configuration] attribute.
    /// </summary>
    public abstract class ClientConfigurationBase
    {
        /// <summary>
        /// The logger name is the prefix plus ClientConfigurationBase, not the derived class,
        /// because GetCurrentMethod runs inside this class's static initializer.
        /// </summary>
        protected static readonly ILog Log = LogManager.GetLogger("Extended:" + MethodInfo.GetCurrentMethod().DeclaringType);
        
        public Configuration BaseConfiguration { get; protected set; }

        ///<summary>
        /// Loads the configuration values and sets the properties that are marked with [ConfigurationProperty] attribute
        ///</summary>
        ///<param name="obj">should be this</param>
        public void InitializeGeneralConfiguration(object obj)
        {
            // get all properties and call getter
            var properties = obj.GetType().GetProperties();

            foreach (var pi in properties)
            {
                //Skip read-only properties
                if (pi.CanWrite == false)
                    continue;
                //Get Attribute that indicates if property should be included in general configuration section
                var customAttributes = pi.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true);
                if (customAttributes.Length == 0)
                    continue;
                // AllowMultiple is false on the attribute, so the first entry is the only one.
                var a = customAttributes[0] as ConfigurationPropertyAttribute;
                if (a == null)
                    continue;
                //Property has attribute => Load value
                var settingsName = pi.Name;
                // A blank or whitespace SettingsName falls back to the property name; for example,
                // a property Port with no SettingsName uses the key Port.
                if (!string.IsNullOrWhiteSpace(a.SettingsName))
                    settingsName = a.SettingsName;
                string value;
                // A general lookup throws ArgumentOutOfRangeException when the key is missing and
                // DefaultValue is null, which stops the whole loop.
                if (a.IsGlobal)
                    value = BaseConfiguration.GetGlobalValue(settingsName, a.DefaultValue, a.IsEncrypted);
                else 
                    value = BaseConfiguration.GetGeneralValue(settingsName, a.DefaultValue, a.IsEncrypted);
                SetConfigurationProperty(obj, pi, value);
            }
        }

        public void SetConfigurationProperty(object obj, string name, string value)
        {
            // An unknown name gives a null PropertyInfo, so the overload below throws.
            var pi = obj.GetType().GetProperty(name);
            SetConfigurationProperty(obj, pi, value);
        }

        public void SetConfigurationProperty(object obj, PropertyInfo pi, string value)
        {
            var tc = TypeDescriptor.GetConverter(pi.PropertyType);
            object valueToSet;
            // If the converter accepts strings, finds the value valid, or is an enum converter,
            // ConvertFrom is used, and it can still throw on bad text such as "abc" for an int.
            // Otherwise the property is reset to a default instance of a value type, or to null.
            if ((tc.CanConvertFrom(typeof(string)) || tc.IsValid(value)) || tc is EnumConverter)
                valueToSet = tc.ConvertFrom(value);
            else //Property will be deleted
                valueToSet = pi.PropertyType.IsValueType ? Activator.CreateInstance(pi.PropertyType) : null;

            pi.SetValue(obj, valueToSet, null);
        }

        public void SaveGeneralConfiguration(object obj)
        {
            // get all properties and call getter
            var properties = obj.GetType().GetProperties();

            foreach (var pi in properties)
            {
                //Skip write-only properties
                if (pi.CanRead == false)
                    continue;
                //Get Attribute that indicates if property should be saved
                object[] customAttributes = pi.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true);
                if (customAttributes.Length == 0)
                    continue;
                var a = customAttributes[0] as ConfigurationPropertyAttribute;
                if (a == null)
                    continue;
                //Property has attribute => Save value
                var settingsName = pi.Name;
                if (!string.IsNullOrWhiteSpace(a.SettingsName))
                    settingsName = a.SettingsName;
                if (a.CreateConfigurationEntry)
                {
                    // A null property value is saved as an empty string, and encrypted values are
                    // masked in the debug log.
                    var value = pi.GetValue(obj, null) ?? string.Empty;
                    var logValue = a.IsEncrypted ? "(Encrypted value)" : value;
                    if (a.IsGlobal)
                    {
                        Log.DebugFormat("GLOBAL for Property: {0}  <{1}> = {2}", pi.Name, settingsName, logValue);
                        BaseConfiguration.SetGlobalValue(settingsName, value.ToString(), a.IsEncrypted);
                    }
                    else
                    {
                        Log.DebugFormat("GENERAL for Property: {0}  <{1}> = {2}", pi.Name, settingsName, logValue);
                        // The attribute is stored next to the value in the general dictionary; the
                        // global path keeps only the string.
                        BaseConfiguration.SetGeneralValue(settingsName, value.ToString(), a.IsEncrypted, a);
                    }
                }
                else
                {
                    // Properties with CreateConfigurationEntry set to false are logged but never
                    // written.
                    Log.DebugFormat("IGNORE for Property: {0}  <{1}>", pi.Name, settingsName);
                }
            }
            // Storing runs once, after every property has been set in memory.
            BaseConfiguration.SettingsProvider.StoreConfigurations();
        }

        public string GetConfigurationProperties(object obj)
        {
            var sbLog = new StringBuilder();

            sbLog.AppendLine("Details of current configuration: ");

            // get all properties and call getter
            var properties = obj.GetType().GetProperties();

            foreach (var pi in properties)
            {
                //Skip write-only properties
                if (pi.CanRead == false)
                    continue;
                //Get Attribute that indicates if property should be saved
                object[] customAttributes = pi.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true);
                if (customAttributes.Length == 0)
                    continue;
                var a = customAttributes[0] as ConfigurationPropertyAttribute;
                if (a == null)
                    continue;
                var value = pi.GetValue(obj, null);
                // Each character becomes one asterisk, followed by a marker, so a 6-character
                // value shows as six asterisks and then "(Encrypted value)".
                if (a.IsEncrypted && value != null)
                    value = new string('*', value.ToString().Length) + "(Encrypted value)";

                //Property has attribute => Log value
                sbLog.AppendFormat("{2}{0}: {1}\n",
                    pi.Name,
                    value,
                    a.IsGlobal ? "[GLOBAL] " : string.Empty
                    );
            }
            return sbLog.ToString();
        }

        ///<summary>
        /// Returns attributes of configuration class at runtime for testing
        ///</summary>
        public Dictionary<string, ConfigurationPropertyAttribute> GetConfigurationPropertyAttributes(object obj)
        {
            var result = new Dictionary<string, ConfigurationPropertyAttribute>();

            // get all properties and call getter
            var properties = obj.GetType().GetProperties();

            foreach (var pi in properties)
            {
                //Skip write-only properties
                if (pi.CanRead == false)
                    continue;
                //Get Attribute that indicates if property should be saved
                var customAttributes = pi.GetCustomAttributes(typeof(ConfigurationPropertyAttribute), true);
                if (customAttributes.Length == 0)
                    continue;
                var a = customAttributes[0] as ConfigurationPropertyAttribute;
                if (a == null)
                    continue;

                // The key is the property name, even when SettingsName overrides the stored key.
                result.Add(pi.Name, a);
            }
            return result;
        }

        public static T GetPropertyValue<T>(object obj, string propertyName)
        {
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            if (string.IsNullOrWhiteSpace(propertyName))
                throw new ArgumentNullException(nameof(propertyName));

            try
            {
                // Only a property whose type matches T is found. When there is none, the null
                // PropertyInfo throws, and that exception, like any other inside the try, is
                // swallowed and returns default(T).
                var pi = obj.GetType().GetProperty(propertyName, typeof(T));
                if(!pi.CanRead)
                    throw new Exception("Property has no getter.");
                return (T)pi.GetValue(obj, null);
            }
            catch
            {
                return default(T);
            }

        }
    }
}
