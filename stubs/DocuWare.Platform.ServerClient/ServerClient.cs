// Stand-in for DocuWare.Platform.ServerClient, the DocuWare Platform .NET client, which is not
// served. It holds only the members that Telmevio.Docuware.PlatformServices calls, named after the
// real client, and answers them from a folder that stands in for the DocuWare server. The
// service URL is a file: URL of that folder, which holds server.xml:
//
// <Server Organization="Example Org" PageSize="100">   PageSize: most documents in a result page
//   <User Name="admin" Password="secret" />
//   <FileCabinet Id="GUID" Name="Invoices">
//     <Field Name="NAME" Type="Text" />            Type: Text, Int, Decimal, Date, DateTime, Keywords
//     <Dialog Id="GUID" Name="Search" />           search dialogs; the first is the default
//     <Stamp Id="GUID" Name="Exported" />
//     <Document Id="1" StoreUser="anna" StoreDate="2024-01-31T10:00:00"
//               ModifyUser="anna" ModifyDate="2024-02-01T09:00:00">
//       <Value Field="NAME">Smith</Value>         index values; dates as yyyy-MM-ddTHH:mm:ss,
//                                                 decimals with a dot
//       <Section File="files/1/invoice.pdf" />    the document's files, relative to the folder
//       <PlacedStamp Stamp="Exported" Layer="1" X="10" Y="20" /> written when a stamp is placed
//     </Document>
//   </FileCabinet>
// </Server>
//
// Searching, paging, downloading, ZIP, updating index values and placing stamps are done on that
// folder, and changes are written back to server.xml. Converting to PDF is the server's renderer,
// which is not rebuilt: PDF sections come back as they are (several merged into one with
// PDFsharp), other content is answered with an error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DocuWare.Platform.ServerClient
{
    public enum DWFieldType { Text, Int, Decimal, Date, DateTime, Keywords }

    public enum ItemChoiceType { String, Int, Decimal, Date, DateTime, Keywords }

    public enum DialogExpressionOperation { And, Or }

    public enum FileDownloadType { Auto, PDF, Zip }

    /// <summary>A response of the server with its deserialized content.</summary>
    public class DeserializedHttpResponse<T>
    {
        public T Content { get; internal set; }
    }

    /// <summary>The connection to the server (here: to the folder of its server.xml).</summary>
    public class ServiceConnection
    {
        internal string Folder;
        internal XElement Server;

        private ServiceConnection() { }

        public static ServiceConnection Create(Uri serviceUri, string userName, string password, string organization = null)
        {
            var folder = serviceUri.LocalPath;
            var file = Path.Combine(folder, "server.xml");
            if (!serviceUri.IsFile || !File.Exists(file))
                throw new HttpRequestException("The server " + serviceUri + " cannot be reached.");
            var server = XElement.Load(file);
            if (!server.Elements("User").Any(u => (string)u.Attribute("Name") == userName && (string)u.Attribute("Password") == password))
                throw new HttpRequestException("401 (Unauthorized): the user name or password is wrong.");
            if (!string.IsNullOrEmpty(organization) && (string)server.Attribute("Organization") != organization)
                throw new HttpRequestException("404 (Not Found): the organization " + organization + " does not exist.");
            return new ServiceConnection { Folder = folder, Server = server };
        }

        public Organization[] Organizations => new[] { new Organization { Connection = this, Name = (string)Server.Attribute("Organization") } };

        public DeserializedHttpResponse<Document> GetFromDocumentForDocument(int documentId, string fileCabinetId)
        {
            var cabinet = Organizations[0].Cabinet(fileCabinetId);
            var element = cabinet.Element.Elements("Document").FirstOrDefault(d => (int)d.Attribute("Id") == documentId)
                          ?? throw new HttpRequestException("404 (Not Found): document " + documentId + " does not exist.");
            return new DeserializedHttpResponse<Document> { Content = new Document(cabinet, element) };
        }

        /// <summary>
        /// Only drops the loaded server.xml. The real client also ends the session on the server,
        /// but no logoff takes place here. Any later call through this connection or its cabinets
        /// throws, because Server is then null.
        /// </summary>
        public void Disconnect()
        {
            Server = null;
        }

        internal void Save()
        {
            Server.Save(Path.Combine(Folder, "server.xml"));
        }
    }

    public class Organization
    {
        internal ServiceConnection Connection;

        public string Name { get; internal set; }

        public FileCabinets GetFileCabinetsFromFilecabinetsRelation()
        {
            return new FileCabinets { FileCabinet = Connection.Server.Elements("FileCabinet").Select(e => new FileCabinet(Connection, e)).ToList() };
        }

        internal FileCabinet Cabinet(string id)
        {
            return GetFileCabinetsFromFilecabinetsRelation().FileCabinet.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.OrdinalIgnoreCase))
                   ?? throw new HttpRequestException("404 (Not Found): file cabinet " + id + " does not exist.");
        }
    }

    public class FileCabinets
    {
        public List<FileCabinet> FileCabinet { get; set; }
    }

    public class FileCabinet
    {
        internal ServiceConnection Connection;
        internal XElement Element;

        internal FileCabinet(ServiceConnection connection, XElement element)
        {
            Connection = connection;
            Element = element;
            Id = (string)element.Attribute("Id");
            Name = (string)element.Attribute("Name");
            Fields = element.Elements("Field").Select(f => new FileCabinetField
            {
                DBFieldName = (string)f.Attribute("Name"),
                DisplayName = (string)f.Attribute("DisplayName") ?? (string)f.Attribute("Name"),
                DWFieldType = (DWFieldType)Enum.Parse(typeof(DWFieldType), (string)f.Attribute("Type") ?? "Text")
            }).ToList();
        }

        public string Id { get; }

        public string Name { get; }

        public List<FileCabinetField> Fields { get; }

        public DialogInfos GetDialogInfosFromSearchesRelation()
        {
            return new DialogInfos { Dialog = Element.Elements("Dialog").Select(d => new DialogInfo { Cabinet = this, Id = (string)d.Attribute("Id"), DisplayName = (string)d.Attribute("Name") }).ToList() };
        }

        public Stamps GetStampsFromStampsRelation()
        {
            return new Stamps { Stamp = Element.Elements("Stamp").Select(s => new Stamp { Id = (string)s.Attribute("Id"), Name = (string)s.Attribute("Name") }).ToList() };
        }
    }

    public class FileCabinetField
    {
        public string DBFieldName { get; set; }
        public string DisplayName { get; set; }
        public DWFieldType DWFieldType { get; set; }
    }

    public class DialogInfos
    {
        public List<DialogInfo> Dialog { get; set; }
    }

    public class DialogInfo
    {
        internal FileCabinet Cabinet;

        public string Id { get; set; }

        public string DisplayName { get; set; }

        public Dialog GetDialogFromSelfRelation()
        {
            return new Dialog { Cabinet = Cabinet, Id = Id };
        }
    }

    public class Dialog
    {
        internal FileCabinet Cabinet;

        public string Id { get; set; }

        /// <summary>Runs the query: each condition's field matches one of its values ('*' a wildcard, two values a range).</summary>
        public DocumentsQueryResult GetDocumentsResult(DialogExpression query)
        {
            Func<XElement, DialogExpressionCondition, bool> holds = (document, condition) =>
            {
                var field = Cabinet.Fields.FirstOrDefault(f => f.DBFieldName == condition.DBName)
                            ?? throw new HttpRequestException("400 (Bad Request): field " + condition.DBName + " is unknown.");
                var value = DocumentValue(document, condition.DBName);
                if (condition.Value.Count == 2 && field.DWFieldType != DWFieldType.Text && field.DWFieldType != DWFieldType.Keywords)
                    return Compare(field, value, condition.Value[0]) >= 0 && Compare(field, value, condition.Value[1]) <= 0;
                return condition.Value.Any(v => value != null && (field.DWFieldType == DWFieldType.Text || field.DWFieldType == DWFieldType.Keywords
                    ? Regex.IsMatch(value, "^" + Regex.Escape(v).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase)
                    : Compare(field, value, v) == 0));
            };
            var conditions = query.Condition ?? new List<DialogExpressionCondition>();
            var hits = Cabinet.Element.Elements("Document")
                .Where(d => conditions.Count == 0 || (query.Operation == DialogExpressionOperation.Or ? conditions.Any(c => holds(d, c)) : conditions.All(c => holds(d, c))))
                .Select(d => (int)d.Attribute("Id")).ToList();
            return DocumentsQueryResult.Page(Cabinet, hits, query.Start, query.Count);
        }

        internal static string DocumentValue(XElement document, string field)
        {
            return document.Elements("Value").Where(v => (string)v.Attribute("Field") == field).Select(v => v.Value).FirstOrDefault();
        }

        private static int Compare(FileCabinetField field, string stored, string wanted)
        {
            if (stored == null)
                return -1;
            if (field.DWFieldType == DWFieldType.Date || field.DWFieldType == DWFieldType.DateTime)
                return DateTime.Parse(stored, CultureInfo.InvariantCulture).CompareTo(DateTime.Parse(wanted, CultureInfo.InvariantCulture));
            return decimal.Parse(stored, CultureInfo.InvariantCulture).CompareTo(decimal.Parse(wanted, CultureInfo.InvariantCulture));
        }
    }

    public class DialogExpression
    {
        public DialogExpressionOperation Operation { get; set; }
        public List<DialogExpressionCondition> Condition { get; set; }
        public int Start { get; set; }
        public int Count { get; set; } = 100;
    }

    public class DialogExpressionCondition
    {
        public string DBName { get; set; }
        public List<string> Value { get; set; }

        public static DialogExpressionCondition Create(string dbName, params string[] values)
        {
            return new DialogExpressionCondition { DBName = dbName, Value = values.ToList() };
        }
    }

    /// <summary>One page of a search result; NextRelationLink is null on the last page.</summary>
    public class DocumentsQueryResult
    {
        private FileCabinet _cabinet;
        private List<int> _hits;
        private int _next;
        private int _pageSize;

        public List<Document> Items { get; private set; }

        public CountPlusValue Count { get; private set; }

        public string NextRelationLink { get; private set; }

        internal static DocumentsQueryResult Page(FileCabinet cabinet, List<int> hits, int start, int count)
        {
            count = Math.Min(count, (int?)cabinet.Connection.Server.Attribute("PageSize") ?? 100);
            var page = hits.Skip(start).Take(count).ToList();
            var next = start + page.Count;
            return new DocumentsQueryResult
            {
                _cabinet = cabinet, _hits = hits, _next = next, _pageSize = count,
                Count = new CountPlusValue { Value = hits.Count },
                Items = page.Select(id => new Document(cabinet, cabinet.Element.Elements("Document").First(d => (int)d.Attribute("Id") == id))).ToList(),
                NextRelationLink = next < hits.Count ? "/FileCabinets/" + cabinet.Id + "/Query/Results?start=" + next : null
            };
        }

        public DocumentsQueryResult GetDocumentsQueryResultFromNextRelation()
        {
            if (NextRelationLink == null)
                throw new InvalidOperationException("There is no next page.");
            return Page(_cabinet, _hits, _next, _pageSize);
        }
    }

    public class CountPlusValue
    {
        public int Value { get; set; }
    }

    public class Document
    {
        internal FileCabinet Cabinet;
        internal XElement Element;

        internal Document(FileCabinet cabinet, XElement element)
        {
            Cabinet = cabinet;
            Element = element;
            Id = (int)element.Attribute("Id");
            FileCabinetId = cabinet.Id;
        }

        public int Id { get; }

        public string FileCabinetId { get; }

        /// <summary>The index values with the system fields DWSTOREUSER, DWSTOREDATETIME, DWMODUSER and DWMODDATETIME.</summary>
        public List<DocumentIndexField> Fields => Cabinet.Fields.Select(f => new DocumentIndexField
        {
            FieldName = f.DBFieldName,
            ItemElementName = f.DWFieldType == DWFieldType.Text ? ItemChoiceType.String : (ItemChoiceType)Enum.Parse(typeof(ItemChoiceType), f.DWFieldType.ToString()),
            Item = Dialog.DocumentValue(Element, f.DBFieldName)
        }).Concat(new[]
        {
            new DocumentIndexField { FieldName = "DWSTOREUSER", Item = (string)Element.Attribute("StoreUser"), SystemField = true },
            new DocumentIndexField { FieldName = "DWSTOREDATETIME", Item = (string)Element.Attribute("StoreDate"), ItemElementName = ItemChoiceType.DateTime, SystemField = true },
            new DocumentIndexField { FieldName = "DWMODUSER", Item = (string)Element.Attribute("ModifyUser"), SystemField = true },
            new DocumentIndexField { FieldName = "DWMODDATETIME", Item = (string)Element.Attribute("ModifyDate"), ItemElementName = ItemChoiceType.DateTime, SystemField = true }
        }).ToList();

        public List<Section> Sections => Element.Elements("Section").Select((s, i) => new Section
        {
            Document = this,
            Id = Id + "_" + i,
            OriginalFileName = Path.GetFileName((string)s.Attribute("File")),
            Path = System.IO.Path.Combine(Cabinet.Connection.Folder, (string)s.Attribute("File"))
        }).ToList();

        /// <summary>
        /// Returns this same object, whereas the real client requests the document again from the
        /// server. Fields and Sections read the live XML element on each call, so the same object
        /// still shows the current values.
        /// </summary>
        public Document GetDocumentFromSelfRelation()
        {
            return this;
        }

        /// <summary>Writes the given index values; the other fields keep theirs.</summary>
        public DocumentIndexFields PutToFieldsRelationForDocumentIndexFields(DocumentIndexFields fields)
        {
            foreach (var field in fields.Field)
            {
                if (Cabinet.Fields.All(f => f.DBFieldName != field.FieldName))
                    throw new HttpRequestException("400 (Bad Request): field " + field.FieldName + " is unknown.");
                Element.Elements("Value").Where(v => (string)v.Attribute("Field") == field.FieldName).Remove();
                if (field.Item != null)
                    Element.Add(new XElement("Value", new XAttribute("Field", field.FieldName), Convert.ToString(field.Item, CultureInfo.InvariantCulture)));
            }
            // Only ModifyDate is changed. ModifyUser keeps its old value, whereas the server also
            // records the user who made the change.
            Element.SetAttributeValue("ModifyDate", DateTime.Now.ToString("s"));
            Cabinet.Connection.Save();
            return new DocumentIndexFields { Field = Fields };
        }

        /// <summary>Downloads the document: its files in one ZIP, or as one PDF (PDF sections only).</summary>
        public DeserializedHttpResponse<Stream> PostToFileDownloadRelationForStream(FileDownload download)
        {
            var sections = Sections;
            // Only Zip is told apart. Every other type, Auto included, takes the PDF path.
            // KeepAnnotations is never read, so placed stamps never appear in a download, as they
            // can from the server when annotations are kept.
            if (download.TargetFileType == FileDownloadType.Zip)
            {
                var zip = new MemoryStream();
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                    foreach (var section in sections)
                        archive.CreateEntryFromFile(section.Path, section.OriginalFileName);
                zip.Position = 0;
                return new DeserializedHttpResponse<Stream> { Content = zip };
            }
            return new DeserializedHttpResponse<Stream> { Content = Section.ToPdf(sections) };
        }
    }

    public class DocumentIndexField
    {
        public string FieldName { get; set; }
        public object Item { get; set; }
        public ItemChoiceType ItemElementName { get; set; }
        public bool SystemField { get; set; }

        public static DocumentIndexField Create(string fieldName, string value)
        {
            return new DocumentIndexField { FieldName = fieldName, Item = value };
        }
    }

    public class DocumentIndexFields
    {
        public List<DocumentIndexField> Field { get; set; }
    }

    public class FileDownload
    {
        public FileDownloadType TargetFileType { get; set; }
        public bool KeepAnnotations { get; set; }
    }

    public class Section
    {
        internal Document Document;
        internal string Path;

        public string Id { get; set; }
        public string OriginalFileName { get; set; }

        /// <summary>The section's file as it was stored.</summary>
        public DeserializedHttpResponse<Stream> GetStreamFromFileDownloadRelation()
        {
            return new DeserializedHttpResponse<Stream> { Content = File.OpenRead(Path) };
        }

        /// <summary>The section as PDF.</summary>
        public DeserializedHttpResponse<Stream> PostToFileDownloadRelationForStream(FileDownload download)
        {
            // The download argument is ignored: the section always comes back as PDF, whatever
            // TargetFileType or KeepAnnotations hold. The real client sends these settings to the
            // server.
            return new DeserializedHttpResponse<Stream> { Content = ToPdf(new List<Section> { this }) };
        }

        /// <summary>Places a stamp on the section; the placement is written back to the server.</summary>
        public void PostToStampRelationForAnnotation(StampPlacement placement)
        {
            var stamp = Document.Cabinet.GetStampsFromStampsRelation().Stamp.FirstOrDefault(s => s.Id == placement.StampId)
                        ?? throw new HttpRequestException("404 (Not Found): stamp " + placement.StampId + " does not exist.");
            Document.Element.Add(new XElement("PlacedStamp",
                new XAttribute("Stamp", stamp.Name), new XAttribute("Section", Id), new XAttribute("Layer", placement.Layer),
                new XAttribute("X", placement.Location.X), new XAttribute("Y", placement.Location.Y),
                (placement.Field ?? new List<FormFieldValue>()).Select(f => new XElement("Value", new XAttribute("Field", f.Name), f.TypedValue))));
            Document.Cabinet.Connection.Save();
        }

        internal static Stream ToPdf(List<Section> sections)
        {
            var other = sections.FirstOrDefault(s => !string.Equals(System.IO.Path.GetExtension(s.Path), ".pdf", StringComparison.OrdinalIgnoreCase));
            if (other != null || sections.Count == 0)
                throw new HttpRequestException("415 (Unsupported Media Type): " + (other?.OriginalFileName ?? "an empty document") + " cannot be converted to PDF here.");
            if (sections.Count == 1)
                return new MemoryStream(File.ReadAllBytes(sections[0].Path));
            using (var merged = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (var section in sections)
                    using (var input = PdfSharp.Pdf.IO.PdfReader.Open(section.Path, PdfSharp.Pdf.IO.PdfDocumentOpenMode.Import))
                        foreach (var page in input.Pages)
                            merged.AddPage(page);
                var result = new MemoryStream();
                merged.Save(result, false);
                result.Position = 0;
                return result;
            }
        }
    }

    public class Stamps
    {
        public List<Stamp> Stamp { get; set; }
    }

    public class Stamp
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class StampPlacement
    {
        public string StampId { get; set; }
        public int Layer { get; set; }
        public Point Location { get; set; }
        public List<FormFieldValue> Field { get; set; }
    }

    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class FormFieldValue
    {
        public string Name { get; set; }
        public string TypedValue { get; set; }
    }
}
