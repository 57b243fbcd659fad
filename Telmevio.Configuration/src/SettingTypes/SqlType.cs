/*
 * Holds a connection string, a database type name and a query, all as text, and writes them as
 * three elements in that order. A null property gives an empty element, and nothing is validated
 * here.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Telmevio.Configuration.SettingTypes
{
    public class SqlType : IComplexSetting
    {
        public string ConnectionString { get; set; }

        public string DatabaseType { get; set; }

        public string Query { get; set; }

        public SettingsType SettingType => SettingsType.Sql;

        public IEnumerable<XElement> GetXml()
        {
            return new[]
            {
                new XElement("ConnectionString", ConnectionString),
                new XElement("DatabaseType", DatabaseType),
                new XElement("Query", Query)
            };
        }
    }
}
