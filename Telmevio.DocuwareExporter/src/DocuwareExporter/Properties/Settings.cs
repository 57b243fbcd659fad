using System.Configuration;

namespace Telmevio.DocuwareExporter.Properties
{
    /// <summary>
    /// The program's settings in the applicationSettings section of its .config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The product licence key.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string LicenseKey => (string)this[nameof(LicenseKey)];
    }
}
