/*
 * Wraps a DocuWare Platform ServiceConnection for login, search, download, stamping and index
 * updates. SimpleLogin must run first, because it sets _connection and _organization, and the
 * other methods reach the server through GetFileCabinet or GetDwDocument. Search results and
 * document reads map server field types to .NET types with GetFieldType. ToServerValue converts
 * values into the server's invariant text, and FromServerValue converts them back into text in the
 * current culture. Each download goes through Download, which copies the server stream to a file
 * and returns a TelmevioFile holding that path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using DocuWare.Platform.ServerClient;
using Telmevio.Common;
using DwDocument = DocuWare.Platform.ServerClient.Document;

namespace Telmevio.Docuware.PlatformServices
{
    /// <summary>
    /// Talks to a DocuWare server through the Platform services client.
    /// </summary>
    public class PlatformServicesProxy
    {
        /// <summary>
        /// Set by SimpleLogin and set to null by Logout; GetDwDocument uses it directly, so the
        /// document methods need an active login.
        /// </summary>
        private ServiceConnection _connection;
        /// <summary>
        /// The first organization the connection lists; file cabinets and stamps are looked up
        /// through it. Logout does not clear it.
        /// </summary>
        private Organization _organization;

        #region connection properties
        public string DocuwareServer { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Organization { get; set; }
        #endregion

        /// <summary>
        /// The number of documents that the last search found.
        /// </summary>
        public int LastSearchDocumentCount { get; private set; }

        /// <summary>
        /// Logs in. A licence for a named organisation refuses a server whose organisation has
        /// another name.
        /// </summary>
        public void SimpleLogin(string licensedOrganisation)
        {
            // A blank or whitespace Organization is passed as null, so the connection is created
            // without naming an organization.
            _connection = ServiceConnection.Create(new Uri(DocuwareServer), UserName, Password,
                string.IsNullOrWhiteSpace(Organization) ? null : Organization);
            // First throws InvalidOperationException if the server lists no organization.
            _organization = _connection.Organizations.First();
            // A null or empty licensed name skips the check. The != comparison is ordinal and
            // case-sensitive, so names that differ only in case are refused.
            if (!string.IsNullOrEmpty(licensedOrganisation) && _organization.Name != licensedOrganisation)
            {
                // Disconnects before throwing, so a refused licence leaves no open connection.
                Logout();
                throw new UnauthorizedAccessException("The license is not valid for the organization " + _organization.Name + ".");
            }
        }

        public void Logout()
        {
            _connection?.Disconnect();
            _connection = null;
        }

        /// <summary>
        /// Fetches the cabinet list on every call and compares each Id, parsed as a Guid, with the
        /// one requested; an unknown Guid throws ArgumentException.
        /// </summary>
        private FileCabinet GetFileCabinet(Guid fileCabinet)
        {
            return _organization.GetFileCabinetsFromFilecabinetsRelation().FileCabinet
                       .FirstOrDefault(fc => new Guid(fc.Id) == fileCabinet)
                   ?? throw new ArgumentException("File cabinet " + fileCabinet + " not found.");
        }

        /// <summary>
        /// Keyed by DB field name, which callers look up by Metadata.FieldName; ToDictionary throws
        /// if two fields share a name.
        /// </summary>
        private Dictionary<string, FieldWrapper> GetFields(FileCabinet fileCabinet)
        {
            return fileCabinet.Fields.ToDictionary(f => f.DBFieldName, f => new FieldWrapper { DBFieldName = f.DBFieldName, DWFieldType = f.DWFieldType });
        }

        /// <summary>
        /// Only Int, Decimal, Date and DateTime get a non-string type; Date and DateTime both map
        /// to DateTime, and every other field type maps to string.
        /// </summary>
        private static Type GetFieldType(DWFieldType type)
        {
            switch (type)
            {
                case DWFieldType.Int:
                    return typeof(int);
                case DWFieldType.Decimal:
                    return typeof(decimal);
                case DWFieldType.Date:
                case DWFieldType.DateTime:
                    return typeof(DateTime);
                default:
                    return typeof(string);
            }
        }

        /// <summary>
        /// An empty metadata list with every field of the file cabinet.
        /// </summary>
        public MetadataCollection NewMetadataList(Guid fileCabinet)
        {
            // Every value starts as null, and SearchFileCabinet turns only non-null values into
            // conditions, so an unchanged list searches without conditions.
            var result = new MetadataCollection { FileCabinetGuid = fileCabinet };
            foreach (var field in GetFields(GetFileCabinet(fileCabinet)).Values)
                result.Add(new Metadata(field.DBFieldName, null, 0, GetFieldType(field.DWFieldType)));
            return result;
        }

        /// <summary>
        /// Searches the file cabinet page by page; entries without a value set no condition, and an
        /// empty dialog Guid means the cabinet's search dialog.
        /// </summary>
        public IEnumerable<Document> SearchFileCabinet(Guid fileCabinet, Guid searchDialog, MetadataCollection criteria, SearchMode searchMode,
            string extensionFieldName, bool showCheckedOutDocuments, int maxResults, bool lessData, bool useNextRelation)
        {
            // This is an iterator, so nothing runs at the call: the lookups, the not-found
            // exceptions and the first server query happen only when the caller starts
            // enumerating.
            var cabinet = GetFileCabinet(fileCabinet);
            var fields = GetFields(cabinet);
            var dialogs = cabinet.GetDialogInfosFromSearchesRelation().Dialog;
            // An empty searchDialog takes the cabinet's first dialog. Otherwise the Id must match,
            // and no match, or a cabinet without dialogs, throws ArgumentException.
            var dialogInfo = searchDialog == Guid.Empty
                ? dialogs.FirstOrDefault()
                : dialogs.FirstOrDefault(d => new Guid(d.Id) == searchDialog);
            if (dialogInfo == null)
                throw new ArgumentException("Search dialog " + searchDialog + " not found.");
            var dialog = dialogInfo.GetDialogFromSelfRelation();

            // criteria must not be null. Only entries with a value become conditions, and each
            // value is converted by its field's server type; a name missing from the cabinet is
            // treated as text. SearchMode.And gives an And expression, and every other mode gives
            // Or.
            var query = new DialogExpression
            {
                Operation = searchMode == SearchMode.And ? DialogExpressionOperation.And : DialogExpressionOperation.Or,
                Condition = criteria.Where(m => m.FieldValue != null)
                    .Select(m => DialogExpressionCondition.Create(m.FieldName, ToServerValue(m.FieldValue, fields.TryGetValue(m.FieldName, out var f) ? f.DWFieldType : DWFieldType.Text)))
                    .ToList()
            };

            var result = dialog.GetDocumentsResult(query);
            // The total hit count the server reports; it can exceed the number of documents
            // yielded when maxResults stops the loop early.
            LastSearchDocumentCount = result.Count.Value;
            var items = result.Items;
            if (!useNextRelation)
            {
                // Classic paging: the query runs again from the next start. Every page is read
                // before the first document is handed out, so index updates made during the export
                // cannot move documents out of the pages still to come.
                items = new List<DwDocument>(items);
                // Example with 250 hits and pages of 100: Start 0+100<250 fetches from 100,
                // 100+100<250 fetches the last 50 from 200, and then 200+50<250 fails. An empty
                // page also ends the loop.
                while (result.Items.Count > 0 && query.Start + result.Items.Count < result.Count.Value)
                {
                    query.Start += result.Items.Count;
                    result = dialog.GetDocumentsResult(query);
                    items.AddRange(result.Items);
                }
            }
            // Counts documents handed out across every page; a maxResults of 0 or less means no
            // limit. Because returned++ runs before the comparison, with maxResults 2 the third
            // item sees 2 and stops the loop, so exactly two are yielded.
            var returned = 0;
            while (true)
            {
                foreach (var item in items)
                {
                    if (maxResults > 0 && returned++ >= maxResults)
                        yield break;
                    yield return ToDocument(item, fileCabinet, fields);
                }
                // With classic paging every page is already in items, so the loop ends after one
                // pass. With the next relation, the loop follows NextRelationLink until the server
                // gives none.
                if (!useNextRelation || result.NextRelationLink == null)
                    yield break;
                result = result.GetDocumentsQueryResultFromNextRelation();
                items = result.Items;
            }
        }

        /// <summary>
        /// Only Date, DateTime and Decimal values that parse in the current culture are converted.
        /// Dates take the sortable yyyy-MM-ddTHH:mm:ss form, and decimals take invariant form:
        /// under a comma culture, "1,5" becomes "1.5". Text that does not parse is sent unchanged.
        /// </summary>
        private static string ToServerValue(string value, DWFieldType type)
        {
            if ((type == DWFieldType.Date || type == DWFieldType.DateTime) && DateTime.TryParse(value, out var date))
                return date.ToString("s", CultureInfo.InvariantCulture);
            if (type == DWFieldType.Decimal && decimal.TryParse(value, out var number))
                return number.ToString(CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>
        /// Reads the server value invariantly and shows it in the current culture; null or empty
        /// values become null. A Date keeps only the short date. Unlike ToServerValue, Parse throws
        /// on text it cannot read.
        /// </summary>
        private static string FromServerValue(object value, DWFieldType type)
        {
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(text))
                return null;
            if (type == DWFieldType.Date)
                return DateTime.Parse(text, CultureInfo.InvariantCulture).ToShortDateString();
            if (type == DWFieldType.DateTime)
                return DateTime.Parse(text, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture);
            if (type == DWFieldType.Decimal)
                return decimal.Parse(text, CultureInfo.InvariantCulture).ToString(CultureInfo.CurrentCulture);
            return text;
        }

        private static Document ToDocument(DwDocument item, Guid fileCabinet, Dictionary<string, FieldWrapper> fields)
        {
            var document = new Document { DocumentId = item.Id, FileCabinetGuid = fileCabinet, MetadataList = new MetadataCollection { FileCabinetGuid = fileCabinet } };
            // Finds the named field on the item and parses it invariantly; First throws if the
            // item lacks that field.
            Func<string, DateTime> date = name => DateTime.Parse(Convert.ToString(item.Fields.First(f => f.FieldName == name).Item, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            foreach (var field in item.Fields)
            {
                // System fields stay out of the metadata list; the four needed below are read from
                // item.Fields directly.
                if (field.SystemField)
                    continue;
                // Throws KeyNotFoundException if the document carries a non-system field that is
                // not in the cabinet's field list.
                var type = fields[field.FieldName].DWFieldType;
                document.MetadataList.Add(new Metadata(field.FieldName, FromServerValue(field.Item, type), 0, GetFieldType(type), 0, true));
            }
            document.StoreUser = Convert.ToString(item.Fields.First(f => f.FieldName == "DWSTOREUSER").Item);
            document.StoreDate = date("DWSTOREDATETIME");
            document.ModificationUser = Convert.ToString(item.Fields.First(f => f.FieldName == "DWMODUSER").Item);
            document.ModificationDate = date("DWMODDATETIME");
            document.SectionCount = item.Sections.Count;
            document.Files = item.Sections.Select(s => s.OriginalFileName).ToList();
            document.SetDocuwareDocumentObject(item);
            return document;
        }

        public Document GetDocumentFromFileCabinet(Guid fileCabinet, int documentId)
        {
            // Maps the document the same way as a search hit, so its metadata go through the same
            // culture conversion.
            var item = GetDwDocument(fileCabinet, documentId).GetDocumentFromSelfRelation();
            return ToDocument(item, fileCabinet, GetFields(GetFileCabinet(fileCabinet)));
        }

        private static TelmevioFile Download(Stream stream, string fileName)
        {
            // The file keeps the given name inside the directory that
            // FileSystem.GetUniqueTemporaryDirectory returns. The using blocks close both the
            // server stream and the new file, even when the copy fails.
            var path = Path.Combine(FileSystem.GetUniqueTemporaryDirectory(true), fileName);
            using (stream)
            using (var file = File.Create(path))
                stream.CopyTo(file);
            return new TelmevioFile { Path = path };
        }

        /// <summary>
        /// Downloads the document's files as they were stored.
        /// </summary>
        public Task<List<TelmevioFile>> ExportDocumentAsync(Document document)
        {
            // Runs on a thread-pool task and loads the document again by its id. Sections are
            // downloaded one after another, and the list keeps section order.
            return Task.Run(() => GetDwDocument(document.FileCabinetGuid, document.DocumentId).Sections
                .Select(s => Download(s.GetStreamFromFileDownloadRelation().Content, s.OriginalFileName)).ToList());
        }

        private DwDocument GetDwDocument(Guid fileCabinet, int documentId)
        {
            // The cabinet Guid is sent as its string form; this needs _connection from
            // SimpleLogin.
            return _connection.GetFromDocumentForDocument(documentId, fileCabinet.ToString()).Content;
        }

        /// <summary>
        /// Downloads the document's files in one ZIP file.
        /// </summary>
        public TelmevioFile ExportDocumentZipped(Guid fileCabinet, int documentId)
        {
            var stream = GetDwDocument(fileCabinet, documentId).PostToFileDownloadRelationForStream(new FileDownload { TargetFileType = FileDownloadType.Zip }).Content;
            // The file is named after the document id, for example 4711.zip.
            return Download(stream, documentId + ".zip");
        }

        /// <summary>
        /// Downloads the document as PDF: -1 all sections, else the section at the index (an index
        /// past the last means the last).
        /// </summary>
        public string ExportDocumentWithAnnotations(string fileCabinetId, int documentId, int sectionIndex, bool keepAnnotations)
        {
            var document = GetDwDocument(new Guid(fileCabinetId), documentId);
            var download = new FileDownload { TargetFileType = FileDownloadType.PDF, KeepAnnotations = keepAnnotations };
            Stream stream;
            // A negative index downloads the whole document as a single PDF.
            if (sectionIndex < 0)
            {
                stream = document.PostToFileDownloadRelationForStream(download).Content;
            }
            else
            {
                var sections = document.Sections;
                // Math.Min clamps the index: with 3 sections, index 7 gives section 2. A document
                // with no sections gives index -1 and throws.
                stream = sections[Math.Min(sectionIndex, sections.Count - 1)].PostToFileDownloadRelationForStream(download).Content;
            }
            return Download(stream, documentId + ".pdf");
        }

        /// <summary>
        /// Places the named stamp on the document's first section; stamp fields take the values of
        /// the metadata fields of the same name.
        /// </summary>
        public void AddStamp(Guid fileCabinet, int documentId, string stampName, MetadataCollection metadata, int layer, int posX, int posY)
        {
            // The first stamp whose name matches exactly, case included, is used.
            var stamp = GetFileCabinet(fileCabinet).GetStampsFromStampsRelation().Stamp.FirstOrDefault(s => s.Name == stampName)
                        ?? throw new ArgumentException("Stamp " + stampName + " not found.");
            // First throws when the document has no section. Only metadata entries with a value
            // become stamp fields, and null metadata places the stamp without field values.
            GetDwDocument(fileCabinet, documentId).Sections.First().PostToStampRelationForAnnotation(new StampPlacement
            {
                StampId = stamp.Id,
                Layer = layer,
                Location = new DocuWare.Platform.ServerClient.Point { X = posX, Y = posY },
                Field = (metadata ?? new MetadataCollection()).Where(m => m.FieldValue != null)
                    .Select(m => new FormFieldValue { Name = m.FieldName, TypedValue = m.FieldValue }).ToList()
            });
        }

        /// <summary>
        /// Writes the fields in the document's metadata list (UpdateMode.Changed); the others keep
        /// their values.
        /// </summary>
        public Task UpdateDocumentAsync(Guid fileCabinet, Document document, UpdateMode updateMode)
        {
            // Every entry in the list is sent, with a null value sent as null. A field name that
            // is not in the cabinet throws KeyNotFoundException inside the task, so the exception
            // appears when the task is awaited.
            return Task.Run(() =>
            {
                var fields = GetFields(GetFileCabinet(fileCabinet));
                var values = document.MetadataList
                    .Select(m => DocumentIndexField.Create(m.FieldName, m.FieldValue == null ? null : ToServerValue(m.FieldValue, fields[m.FieldName].DWFieldType)))
                    .ToList();
                GetDwDocument(fileCabinet, document.DocumentId).PutToFieldsRelationForDocumentIndexFields(new DocumentIndexFields { Field = values });
            });
        }
    }
}
