using System;
using System.Collections.Generic;
using System.Data;
using Telmevio.Docuware;
using Telmevio.DocuwareExporter.Configuration;

namespace Telmevio.DocuwareExporterPlatform
{
    /// <summary>
    /// Finds the documents to export with the profile's SQL query; each row names one by its
    /// DWDOCID column.
    /// </summary>
    public class SqlSearch
    {
        private readonly ConfigurationProfile _profile;

        public SqlSearch(ConfigurationProfile profile)
        {
            _profile = profile;
        }

        public int LastSearchDocumentCount { get; private set; }

        public IEnumerable<Document> Search()
        {
            var table = new DatabaseProvider(_profile.SqlConnectionString).GetDataTable(_profile.SqlSearchQuery);
            LastSearchDocumentCount = table?.Rows.Count ?? 0;
            if (table == null)
                yield break;
            foreach (DataRow row in table.Rows)
                yield return new Document { DocumentId = Convert.ToInt32(row["DWDOCID"]), FileCabinetGuid = _profile.DWArchivGuid };
        }
    }
}
