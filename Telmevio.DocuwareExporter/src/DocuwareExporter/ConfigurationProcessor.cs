/*
 * Reads one export profile, logs in to the DocuWare server, finds documents through the archive
 * search or an SQL query, and writes each document to disk. For each document, the file names and
 * folders come from metadata placeholders. The code can also stamp the document, write index files
 * and write update values back to the archive. After the loop, documents can be bundled into one
 * ZIP or merged PDF per group. The static proxy `_dw` is created in ProcessConfiguration and used
 * by Export, so Export only runs inside ProcessConfiguration. Static helpers turn legacy `.config`
 * settings into XML profiles and list the profile files.
 */
using Telmevio.Common;
using Telmevio.Common.Security;
using Telmevio.Configuration;
using Telmevio.Docuware;
using Telmevio.Docuware.PlatformServices;
using Telmevio.DocuwareExporter.Configuration;
using Telmevio.DocuwareExporter.ScribanTemplating;
using Telmevio.DocuwareExporterPlatform;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Vintasoft.Imaging;
using Vintasoft.Imaging.Codecs.Encoders;
using Vintasoft.Imaging.Codecs.ImageFiles.Tiff;
using Vintasoft.Imaging.Drawing;

namespace Telmevio.DocuwareExporter
{
    /// <summary>
    /// One instance is bound to one profile file. The constructor picks and loads the file, and
    /// ProcessConfiguration runs the whole export for it.
    /// </summary>
    public class ConfigurationProcessor
    {
        /// <summary>
        /// Settings loaded from the resolved file. It is read only in the constructor, to build
        /// `_profile`.
        /// </summary>
        private readonly SettingsProvider _sp;
        /// <summary>
        /// The first configuration in the file, wrapped as a profile. Every search, naming, export
        /// and stamping setting is read from here. Export also writes a resolved template path back
        /// into it.
        /// </summary>
        private readonly ConfigurationProfile _profile;
        /// <summary>
        /// Static, so it is shared by all instances. ProcessConfiguration assigns it, Export calls
        /// it for search, download, stamping and update, and the `finally` block logs it out.
        /// </summary>
        private static PlatformServicesProxy _dw;

        /// <summary>
        /// Resolves a bare name. For example "Invoices" becomes "Invoices.xml", which is then
        /// placed in the application folder under CommonApplicationData. A name that already has an
        /// extension gets no ".xml". A name with any directory part, such as "sub\a.xml", is used
        /// as given. A missing file throws FileNotFoundException unless createNew is true; in that
        /// case an empty configuration file is created first and then loaded like an existing one.
        /// </summary>
        public ConfigurationProcessor(string configFile, bool createNew = false)
        {
            if (string.IsNullOrEmpty(Path.GetExtension(configFile)))
            {
                configFile += ".xml";
            }
            if (string.IsNullOrEmpty(Path.GetDirectoryName(configFile)))
            {
                configFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter", configFile);
            }

            if (!File.Exists(configFile))
            {
                if (!createNew)
                {
                    throw new FileNotFoundException("Configuration file " + configFile + " not found.");
                }

                SettingsProvider.CreateEmptyConfigurationFile(configFile, "");
            }

            _sp = new SettingsProvider(configFile);
            // `First()` throws InvalidOperationException if the file holds no configuration. Any
            // configurations after the first are ignored.
            _profile = new ConfigurationProfile(_sp.Configurations.Values.First());
        }

        /// <summary>
        /// Every exception is logged here and not rethrown, so the caller cannot tell success from
        /// failure. The `finally` block always logs out and removes the temporary folders, whether
        /// the run succeeded or failed.
        /// </summary>
        public void ProcessConfiguration(ExecutionOptions options)
        {
            try
            {
                Program.Log.Info("Connecting to DocuWare");

                // The profile stores the password encrypted. It is decrypted only to hand it to
                // the proxy.
                _dw = new PlatformServicesProxy
                {
                    DocuwareServer = _profile.DWServiceUrl,
                    UserName = _profile.DWUser,
                    Password = _profile.DWPassword.Decrypt(),
                    Organization = _profile.DWOrganization
                };
                _dw.SimpleLogin(options.LicensedOrganisation);

                // With no ExportPath there is no search and no export. The run still logs
                // "Processing finished" and then logs out.
                if (!string.IsNullOrWhiteSpace(_profile.ExportPath))
                {
                    var search = string.Empty;
                    if (options.OverrideQuery)
                    {
                        search = options.Query;
                    }
                    // Override strings use "Field=Value" pairs joined by '#'. For example, a
                    // configured Status=Open with the override "Status=Done#Year=2020" yields
                    // ["Status=Done", "Year=2020"]. A key on the command line replaces the
                    // configured value with the same key.
                    var searchData = GetList(_profile.DWArchivFilter, search);

                    var update = string.Empty;
                    if (options.OverrideUpdateData)
                    {
                        update = options.UpdateData;
                    }
                    var updateData = GetList(_profile.DWArchivUpdateIndex, update);

                    var fileCabinetGuid = _profile.DWArchivGuid;
                    if (options.OverrideFileCabinet)
                    {
                        // A malformed GUID string makes `new Guid` throw FormatException. The
                        // general handler below logs it, and nothing is exported.
                        fileCabinetGuid = new Guid(options.FileCabinet);
                    }

                    var searchDialogGuid = _profile.DWSearchDialog;
                    if (options.OverrideSearchDialog)
                    {
                        searchDialogGuid = new Guid(options.SearchDialog);
                    }

                    // The profile's FileName is passed as the export file name pattern.
                    // Placeholders in it are filled per document inside Export.
                    Export(searchData, updateData, fileCabinetGuid, searchDialogGuid, _profile.ExportPath, _profile.FileName);
                }
                else
                {
                    Program.Log.Warn("No export path defined.");
                }
                Program.Log.Info("Processing finished");
            }
            catch (HttpRequestException e)
            {
                // Logs the inner exception's message. If the inner exception is an
                // AggregateException, it logs each of its inner exceptions instead, one level deep
                // only.
                Program.Log.Error($"HttpRequestException: {e.Message}", e);
                if (e.InnerException != null)
                {
                    Program.Log.Error("Further information: ");
                    if (e.InnerException is AggregateException agr)
                    {
                        foreach (var aggrInnerException in agr.InnerExceptions)
                        {
                            Program.Log.Error(aggrInnerException.Message);
                        }
                    }
                    else
                    {
                        Program.Log.Error(e.InnerException.Message);
                    }
                }
                // The separator goes straight to the console, while the stack trace itself goes
                // through the log.
                Console.WriteLine(new string('-', 20) + "STACK TRACE" + new string('-', 20));
                Program.Log.Error(e.StackTrace);
            }
            catch (Exception e)
            {
                Program.Log.Error("General Error." + e.Message, e);
                Console.WriteLine(new string('-', 20) + "STACK TRACE" + new string('-', 20));
                Program.Log.Error(e.StackTrace);
            }
            finally
            {
                // `_dw` may be null if the failure happened before the proxy was assigned, hence
                // the null-conditional call.
                _dw?.Logout();
                FileSystem.CleanupAllTemporaryLocations();
            }
        }

        /// <summary>
        /// Runs the search, then exports documents one at a time. A failure in one document is
        /// logged, and the loop moves on to the next. After the loop, ZIP or merged-PDF bundles and
        /// result-set index files are written. searchData and updateData hold "Field=Value" strings
        /// as built by GetList. exportPattern is the file name pattern, and ExportPath is the
        /// folder pattern.
        /// </summary>
        private void Export(List<string> searchData, List<string> updateData, Guid fileCabinet, Guid searchDialog, string exportPath, string exportPattern)
        {
            var indexFileSource = _profile.IndexFileMode;
            var indexFileEncoding = Utils.GetEncoding(_profile.IndexFileEncoding);

            // True for every index mode except Disabled. Document mode saves the index file after
            // each document; ResultSet mode saves once after the loop.
            var mergeIndexFile = indexFileSource != IndexFileMode.Disabled;

            var exportTarget = StringExtensions.ToEnumValue<ExportTarget>(_profile.ExportTarget);
            var exportMode = _profile.ExportMode;

            // If the export target is a merged PDF file, only PDF export is allowed
            if (exportTarget == ExportTarget.MergedPdf && exportMode != ExportMode.Pdf && exportMode != ExportMode.PdfWithAnnotations)
            {
                exportMode = ExportMode.Pdf;
            }

            var searchMode = _profile.SearchMode;
            var enableStamps = _profile.EnableStamps;
            // These license checks run before the `try` below. Their exceptions therefore skip the
            // export error handler and reach ProcessConfiguration's general handler, and nothing
            // is searched or exported.
            if (enableStamps && !Program.License.CanAddStamps)
            {
                throw new Exception("Your license does not include adding stamps to documents.");
            }

            if ((exportMode == ExportMode.Tiff || exportMode == ExportMode.TiffWithAnnotations) && !Program.License.CanExportAsTiff)
            {
                throw new Exception("Your license does not include converting exported documents to TIFF files");
            }

            if (exportTarget == ExportTarget.ZipFile && !Program.License.CanExportIntoZipFile)
            {
                throw new Exception("Your license does not include the export of documents to a ZIP file");
            }
            try
            {
                // Keyed by the fully resolved index file path. Documents whose pattern resolves to
                // the same path share one index file object, which collects content across them.
                var indexFiles = new Dictionary<string, IIndexFile>();

                // Created in both search modes. In SQL mode it also supplies the total document
                // count used for progress.
                var searchObj = new SqlSearch(_profile);
                var searchParser = new SearchCriteriaParser();



                IEnumerable<Document> documents;
                var documentCount = 0;

                if (searchMode == DocuwareExporterPlatform.SearchMode.DWSearch)
                {
                    var dwMetadata = _dw.NewMetadataList(fileCabinet);
                    dwMetadata.SetValue("DWDOCID", null);
                    foreach (var fieldData in searchData)
                    {
                        // Entries that are blank or have no '=' are skipped without a message.
                        if (string.IsNullOrWhiteSpace(fieldData) || fieldData.IndexOf('=') == -1)
                        {
                            //invalid fieldData parameter -> skip this data.
                            continue;
                        }

                        // Split cuts at every '=', so only the text between the first and second
                        // '=' becomes the value. For example, "A=b=c" filters field A by "b".
                        var data = fieldData.Split('=');
                        // search criteria could contain placeholders and custom templating values
                        var valueString = data[1];
                        // Without this license feature, the value goes to the search literally,
                        // including any placeholder syntax it contains.
                        if (Program.License.CanParseSearchCriteria)
                        {
                            valueString = searchParser.ParseValue(valueString);
                        }
                        Program.Log.DebugFormat("Adding search filter to Field: {0} Value: {1}", data[0], valueString);
                        dwMetadata.SetValue(data[0], valueString);
                    }
                    Program.Log.Debug("Verifying search vs. update fields");
                    // Starts true. It turns false as soon as any valid search field name also
                    // appears among the update fields, compared ignoring case. For example, search
                    // "Status=Open" with update "status=Exported" selects the classic search.
                    var useNextRelation = true;
                    // updateData holds the configured update fields and those given on the command
                    // line.
                    if (updateData.Count == 0)
                    {
                        Program.Log.Debug("No DWArchivUpdateIndex has been defined.");
                    }
                    else
                    {
                        foreach (var fieldData in searchData)
                        {
                            if (string.IsNullOrWhiteSpace(fieldData) || fieldData.IndexOf('=') == -1)
                            {
                                continue;
                            }

                            var data = fieldData.Split('=');
                            if (updateData.Any(f => f.Split('=')[0].Equals(data[0], StringComparison.InvariantCultureIgnoreCase)))
                            {
                                Program.Log.DebugFormat("Search field {0} is also used for index-update.", data[0]);
                                useNextRelation = false;
                                break;
                            }
                        }
                    }
                    Program.Log.Debug(useNextRelation ? "Use 'NextRelation-Search' to retrieve documents." : "Use 'Classic-search' to retrieve documents.");

                    Program.Log.Info("Executing search in DocuWare");
                    documents = _dw.SearchFileCabinet(fileCabinet, searchDialog, dwMetadata, Docuware.SearchMode.Any, null, false, -1, false, useNextRelation);
                }
                else
                {
                    Program.Log.Info("Executing search with SQL-Query");
                    documents = searchObj.Search();
                }

                // Staging area for the ZIP and merged-PDF targets. Each group gets its own
                // subfolder here, and this folder is removed by the cleanup calls.
                var tempDirectory = FileSystem.GetUniqueTemporaryDirectory(true);
                // Keyed by the resolved group path. Every document overwrites its group's entry,
                // so the last document processed in a group decides that group's bundle name and
                // target folder. For example, two documents in group "2020" with group names A and
                // then B produce B.zip.
                var lastTargetMapping = new Dictionary<string, ExportInfo>();

                // Start estimation
                var stopwatch = Stopwatch.StartNew();

                var exportedDocumentsCount = 0;
                foreach (var documentEntry in documents)
                {
                    // Reset from the profile for every document, because the placeholder
                    // replacement below overwrites this variable.
                    var copyIndexFileNamePattern = _profile.IndexFileNamePattern;

                    // The total comes from whichever search object ran. It is read on every pass
                    // and used only for the progress line and the time estimate.
                    documentCount = searchMode == DocuwareExporterPlatform.SearchMode.DWSearch ? _dw.LastSearchDocumentCount : searchObj.LastSearchDocumentCount;
                    // Counted before the per-document `try`, so documents that fail still count.
                    // This number feeds the progress output and the check after the loop.
                    exportedDocumentsCount++;

                    try
                    {
                        var remainingTime = CompletionTimeEstimator.EstimateCompletionTime(stopwatch.Elapsed, exportedDocumentsCount, documentCount);

                        Program.Log.InfoFormat("[{1}/{2}] Completed in: {3} - Exporting document ID: {0}", 
                            documentEntry.DocumentId, exportedDocumentsCount, documentCount, remainingTime.ToReadableString());

                        // With a volume license, one document is used up before the download
                        // starts, so a document that fails later still consumes one. Once none
                        // remain, each further document throws here. The per-document handler logs
                        // that error, and the loop goes on.
                        if (Program.License.IsVolumeLicense)
                        {
                            if (Program.License.RemainingDocuments == 0)
                            {
                                throw new Exception($"The maximum number of documents ({Program.License.MaxDocuments}) which are included in this license have been exported.");
                            }

                            Program.License.UseDocument();
                        }
                        // Loads the full document, including its metadata list, which drives every
                        // placeholder below.
                        var document = _dw.GetDocumentFromFileCabinet(fileCabinet, documentEntry.DocumentId);

                        var targetPath = exportPath;
                        var groupFileName = _profile.GroupFileNamePattern;
                        var groupPath = _profile.GroupPath;
                        var exportFileName = exportPattern;

                        if (indexFileSource == IndexFileMode.Document)
                        {
                            copyIndexFileNamePattern = _profile.IndexFileNamePattern;
                        }

                        // Each call replaces only the placeholder of one metadata field, so
                        // running over the whole list fills every field placeholder. The group
                        // file name is filled only for bundle targets, and the index name only
                        // when index files are written.
                        foreach (var metadata in document.MetadataList)
                        {
                            groupPath = ReplacePlaceholder(groupPath, metadata);
                            targetPath = ReplacePlaceholder(targetPath, metadata);
                            exportFileName = ReplacePlaceholder(exportFileName, metadata);

                            if (exportTarget == ExportTarget.ZipFile || exportTarget == ExportTarget.MergedPdf)
                            {
                                groupFileName = ReplacePlaceholder(groupFileName, metadata);
                            }

                            if (mergeIndexFile)
                            {
                                copyIndexFileNamePattern = ReplacePlaceholder(copyIndexFileNamePattern, metadata);
                            }
                        }

                        // Built-in DW variables are replaced after the metadata fields. A metadata
                        // field with the same name as a built-in therefore fills that placeholder
                        // first.
                        groupPath = ReplaceVariables(document, groupPath);
                        targetPath = ReplaceVariables(document, targetPath);
                        exportFileName = ReplaceVariables(document, exportFileName);

                        // Folder values go through the path variant of the cleaner, so their
                        // directory structure survives; file names go through the file-name
                        // variant.
                        groupPath = FileSystem.RemoveInvalidCharsFromPath(groupPath);
                        targetPath = FileSystem.RemoveInvalidCharsFromPath(targetPath);
                        exportFileName = FileSystem.RemoveInvalidChars(exportFileName);

                        if (mergeIndexFile)
                        {
                            copyIndexFileNamePattern = ReplaceVariables(document, copyIndexFileNamePattern);
                            copyIndexFileNamePattern = FileSystem.RemoveInvalidChars(copyIndexFileNamePattern);
                        }


                        if (exportTarget == ExportTarget.ZipFile || exportTarget == ExportTarget.MergedPdf)
                        {
                            groupFileName = ReplaceVariables(document, groupFileName);
                            groupFileName = FileSystem.RemoveInvalidChars(groupFileName);
                        }

                        // StampBeforeExport decides whether the stamp is added here, before the
                        // content is fetched, or after the index file step further down. Exactly
                        // one of the two runs when stamps are enabled.
                        if (enableStamps && _profile.StampBeforeExport)
                        {
                            Program.Log.Info("Add stamp to document before export");
                            _dw.AddStamp(fileCabinet, document.DocumentId, _profile.DWStampName, document.MetadataList, _profile.StampLayer, _profile.StampPosX, _profile.StampPosY);
                        }

                        var targetExportPath = targetPath;
                        // For bundle targets, files are written into the group's staging subfolder
                        // instead of the target folder. The final ZIP or PDF is written to
                        // targetPath after the loop.
                        if (exportTarget == ExportTarget.ZipFile || exportTarget == ExportTarget.MergedPdf)
                        {
                            targetExportPath = Path.Combine(tempDirectory, groupPath);
                        }

                        // Last document sets targetPath and fileName used after execution
                        lastTargetMapping[groupPath] = new ExportInfo
                        {
                            GroupPath = targetExportPath,
                            TargetPath = targetPath,
                            FileName = exportTarget == ExportTarget.ZipFile || exportTarget == ExportTarget.MergedPdf ? groupFileName : String.Empty
                        };

                        // This creates either the final target folder or the group's staging
                        // subfolder, depending on the export target.
                        if (!Directory.Exists(targetExportPath))
                        {
                            Program.Log.Info("Creating directories for path " + targetExportPath);
                            Directory.CreateDirectory(targetExportPath);
                        }

                        switch (exportMode)
                        {
                            // With Disabled, no file is written, but the index file, stamping and
                            // metadata update steps below still run.
                            case ExportMode.Disabled:
                                break;

                            case ExportMode.OriginalFormat:
                            case ExportMode.OriginalFormatZipped:
                                {
                                    List<TelmevioFile> files;
                                    if (exportMode == ExportMode.OriginalFormat)
                                    {
                                        // The async export is waited on synchronously. Any
                                        // exception surfaces here and is handled by the
                                        // per-document catch.
                                        files = _dw.ExportDocumentAsync(document).GetAwaiter().GetResult();
                                    }
                                    else
                                    {
                                        files = new List<TelmevioFile>()
                                        {
                                            _dw.ExportDocumentZipped(document.FileCabinetGuid, document.DocumentId)
                                        };
                                    }

                                    // A numeric suffix is added only when the export returns more
                                    // than one file. For example, three files for "Inv" become
                                    // Inv_1, Inv_2 and Inv_3, each keeping its own extension. Copy
                                    // overwrites, so documents that resolve to the same name
                                    // replace each other.
                                    for (var fileCounter = 0; fileCounter < files.Count; fileCounter++)
                                    {
                                        var tempFile = files[fileCounter];
                                        var fileExtension = Path.GetExtension(tempFile);

                                        var extension = string.Empty;
                                        if (files.Count > 1)
                                        {
                                            extension = string.Format("_{0}", fileCounter + 1);
                                        }

                                        var exportedFile = Path.Combine(targetExportPath, exportFileName + extension + fileExtension);

                                        File.Copy(tempFile, exportedFile, true);
                                    }
                                }

                                break;

                            default:
                                {
                                    // This branch covers the PDF and TIFF modes, with or without
                                    // annotations. All of them first fetch a rendered file for the
                                    // section chosen by GetSectionIndex.
                                    var convertTiff = exportMode == ExportMode.Tiff || exportMode == ExportMode.TiffWithAnnotations;
                                    var withAnnotations = exportMode == ExportMode.PdfWithAnnotations || exportMode == ExportMode.TiffWithAnnotations;

                                    var sectionIndex = GetSectionIndex();
                                    var tempFile = _dw.ExportDocumentWithAnnotations(fileCabinet.ToString(), document.DocumentId, sectionIndex, withAnnotations);

                                    if (convertTiff)
                                    {
                                        // The TIFF output always gets ".tif", whatever the
                                        // extension of the downloaded file is.
                                        var convertPath = Path.Combine(targetExportPath, exportFileName + ".tif");

                                        ConvertPdfToTiff(tempFile, convertPath, StringExtensions.ToEnumValue<TiffCompression>(_profile.TiffCompression), _profile.TiffResolution);
                                    }
                                    else
                                    {
                                        var fileExtension = Path.GetExtension(tempFile);
                                        var exportedFile = Path.Combine(targetExportPath, exportFileName + fileExtension);

                                        File.Copy(tempFile, exportedFile, true);
                                    }
                                }

                                break;
                        }

                        if (mergeIndexFile)
                        {
                            // The index file is placed under targetPath, not the staging folder,
                            // so it is never packed into a ZIP or merged PDF.
                            var indexFilePath = Path.Combine(targetPath, copyIndexFileNamePattern);
                            IIndexFile indexFile;

                            // A new index file takes its template from the profile. An empty
                            // TemplateFile selects the legacy CSV writer with the document and
                            // repetition templates. Otherwise the template file's text is loaded.
                            // If that file does not exist, no template definition is set.
                            if (!indexFiles.ContainsKey(indexFilePath))
                            {
                                indexFile = new ScribanIndexFile();

                                if (string.IsNullOrWhiteSpace(_profile.TemplateFile))
                                {
                                    indexFile = new LegacyCsvIndexFile(_profile.IndexFileDocumentTemplate, _profile.IndexFileRepetitionTemplate);
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(Path.GetDirectoryName(_profile.TemplateFile)))
                                    {
                                        // A bare template name is looked up in the Templates
                                        // subfolder of the application folder. The resolved path
                                        // is stored back in the profile, so later index files skip
                                        // this step.
                                        _profile.TemplateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter", "Templates",_profile.TemplateFile);
                                    }
                                    if (File.Exists(_profile.TemplateFile))
                                    {
                                        indexFile.TemplateDefinition = File.ReadAllText(_profile.TemplateFile);
                                    }
                                }

                                indexFiles.Add(indexFilePath, indexFile);
                            }

                            // The shared index file gets this document's metadata and DW
                            // variables, and AddContent then adds the content for this document.
                            // AppendToExisting is true only in ResultSet mode.
                            indexFile = indexFiles[indexFilePath];
                            indexFile.TargetFileName = indexFilePath;
                            indexFile.AppendToExisting = indexFileSource == IndexFileMode.ResultSet;
                            indexFile.Metadata = document.MetadataList;
                            indexFile.AddAdditionalVariable("DWDOCID", document.DocumentId);
                            indexFile.AddAdditionalVariable("DWMODUSER", document.ModificationUser);
                            indexFile.AddAdditionalVariable("DWMODDATETIME", document.ModificationDate);
                            indexFile.AddAdditionalVariable("DWSTOREUSER", document.StoreUser);
                            indexFile.AddAdditionalVariable("DWSTOREDATETIME", document.StoreDate);
                            indexFile.AddContent();

                            if (indexFileSource == IndexFileMode.Document)
                            {
                                indexFile.Save(indexFileEncoding);
                            }
                        }

                        if (enableStamps && !_profile.StampBeforeExport)
                        {
                            Program.Log.Info("Add stamp to document after export");
                            _dw.AddStamp(fileCabinet, document.DocumentId, _profile.DWStampName, document.MetadataList, _profile.StampLayer, _profile.StampPosX, _profile.StampPosY);
                        }

                        // change document in archive
                        var updateDocument = false;
                        // The metadata list is emptied so that only the update fields set below
                        // are sent with UpdateMode.Changed. This runs after every use of the
                        // original metadata for this document.
                        document.MetadataList.Clear();
                        foreach (var fieldData in updateData)
                        {
                            if (string.IsNullOrWhiteSpace(fieldData) || fieldData.IndexOf('=') == -1)
                            {
                                continue;
                            }

                            // Update entries follow the same rules as search entries: invalid
                            // entries are skipped, the value ends at a second '=', and values are
                            // parsed only if the license allows it.
                            var data = fieldData.Split('=');
                            var valueString = data[1];
                            if (Program.License.CanParseSearchCriteria)
                            {
                                valueString = searchParser.ParseValue(valueString);
                            }

                            Program.Log.DebugFormat("Updating Field: {0} Value: {1}", data[0], valueString);
                            document.MetadataList.SetValue(data[0], valueString);
                            updateDocument = true;
                        }

                        // The archive is written to only if at least one valid update entry was
                        // set.
                        if (updateDocument)
                        {
                            Program.Log.Info("Updating document after export");
                            _dw.UpdateDocumentAsync(fileCabinet, document, UpdateMode.Changed).GetAwaiter().GetResult();
                        }
                    }
                    catch (Exception e)
                    {
                        // This per-document handler keeps the loop going, so one failing document
                        // does not stop the remaining exports.
                        Program.Log.ErrorFormat("Error exporting document {0}. {1}", documentEntry.DocumentId, e.Message);
                        Program.Log.Error(e.StackTrace);

                    }

                }

                // Because failed documents are counted too, bundles and result-set index files are
                // attempted whenever the search returned any document.
                if (exportedDocumentsCount > 0)
                {
                    if (exportTarget == ExportTarget.ZipFile)
                    {
                        Program.Log.Info("Create ZIP file");
                        foreach (var info in lastTargetMapping)
                        {
                            // Each group's staging folder becomes one ZIP, named after the last
                            // group file name recorded for it and placed in the group's target
                            // folder.
                            var targetFiletoCreate = Path.Combine(info.Value.TargetPath, info.Value.FileName + ".zip");

                            if (!Directory.Exists(info.Value.TargetPath))
                            {
                                Directory.CreateDirectory(info.Value.TargetPath);
                            }

                            // CreateFromDirectory throws if the ZIP already exists, so the ZIP of
                            // an earlier run is replaced, as File.Copy replaces exported files.
                            if (File.Exists(targetFiletoCreate))
                            {
                                File.Delete(targetFiletoCreate);
                            }
                            ZipFile.CreateFromDirectory(info.Value.GroupPath, targetFiletoCreate);
                        }
                    }

                    if (exportTarget == ExportTarget.MergedPdf)
                    {
                        Program.Log.Info("Merge exported document into single PDF file");
                        foreach (var info in lastTargetMapping)
                        {
                            var targetFileToCreate = Path.Combine(info.Value.TargetPath, info.Value.FileName + ".pdf");

                            if (!Directory.Exists(info.Value.TargetPath))
                            {
                                Directory.CreateDirectory(info.Value.TargetPath);
                            }

                            var pdfCreator = new PdfCreator();

                            // Only the PDF files in the group's staging folder are merged. Files
                            // with other extensions are left out.
                            pdfCreator.MergeDocuments(targetFileToCreate, Directory.GetFiles(info.Value.GroupPath, "*.pdf"));
                        }
                    }

                    // add search index
                    if (indexFileSource == IndexFileMode.ResultSet && indexFiles.Count > 0)
                    {
                        Program.Log.Debug($"Writing {indexFiles.Count} IndexFiles");
                        foreach (var kv in indexFiles)
                        {
                            Program.Log.Debug("  Writing IndexFile " + kv.Key);
                            kv.Value.Save(indexFileEncoding);
                        }
                    }
                }

                // cleanup everything
                FileSystem.CleanupAllTemporaryLocations();
            }
            catch (AggregateException e)
            {
                Program.Log.Error("Export error. Reason(s) below");
                foreach (var exception in e.InnerExceptions)
                {
                    Program.Log.Error(exception.Message, exception);
                }

            }
            catch (Exception e)
            {
                Program.Log.Error("Export error. " + e.Message, e);
                Program.Log.Error(e.StackTrace);
            }
        }

        /// <summary>
        /// Maps the coverage setting to the section index passed to the export call. For example,
        /// FirstSection gives 0, and SectionIndex passes the configured number unchanged. An
        /// unknown value throws; inside Export, that exception is logged for the document.
        /// </summary>
        private int GetSectionIndex()
        {
            switch (_profile.ExportCoverage)
            {
                case ExportCoverage.All:
                    return -1;

                case ExportCoverage.FirstSection:
                    return 0;

                case ExportCoverage.LastSection:
                    // index is ignored when > number of available document sections
                    return int.MaxValue;

                case ExportCoverage.SectionIndex:
                    return _profile.SectionIndex;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Replaces the fixed DW placeholders with the document's ID, users and dates. DWSTOREDATE
        /// uses the current culture's short date. The DATETIME variants use the sortable "s"
        /// pattern (yyyy-MM-ddTHH:mm:ss), so they contain ':', which the later file-name cleaning
        /// has to deal with.
        /// </summary>
        private string ReplaceVariables(Document document, string pattern)
        {
            pattern = pattern.Replace("{DWDOCID}", document.DocumentId.ToString());
            pattern = pattern.Replace("{DWSTOREDATE}", document.StoreDate.ToShortDateString());
            pattern = pattern.Replace("{DWSTOREDATETIME}", document.StoreDate.ToString("s"));
            pattern = pattern.Replace("{DWSTOREUSER}", document.StoreUser);
            pattern = pattern.Replace("{DWMODUSER}", document.ModificationUser);
            pattern = pattern.Replace("{DWMODDATETIME}", document.ModificationDate.ToString("s"));
            return pattern;
        }

        /// <summary>
        /// Renders every page of the PDF at the given DPI, horizontal and vertical alike, with
        /// bilinear interpolation and anti-aliasing. The pages are encoded into one TIFF at
        /// outputPath with the chosen compression. The loaded images are disposed explicitly before
        /// the collection itself is disposed.
        /// </summary>
        private void ConvertPdfToTiff(string pdfFile, string outputPath, TiffCompression compression, float dpi = 300)
        {
            using (var imageCollection = new ImageCollection())
            {
                imageCollection.Add(pdfFile);

                imageCollection.SetRenderingSettings(
                    new RenderingSettings(dpi, dpi, ImageInterpolationMode.HighQualityBilinear,
                        DrawingSmoothingMode.AntiAlias));

                using (var tiffEncoder = new TiffEncoder(true))
                {
                    tiffEncoder.Settings.Compression = compression;

                    imageCollection.SaveSync(outputPath, tiffEncoder);
                }

                imageCollection.ClearAndDisposeItems();
            }
        }

        /// <summary>
        /// Only DateTime fields are reformatted; other values come back unchanged. A null value
        /// returns null, and `String.Replace` with a null replacement deletes the placeholder. A
        /// date that cannot be parsed throws InvalidCastException, which makes the whole document
        /// fail in Export.
        /// </summary>
        private string FormatValue(string value, Type type, string format = "")
        {
            if (value == null)
            {
                return null;
            }

            if (type == typeof(DateTime))
            {
                var culture = Thread.CurrentThread.CurrentCulture;

                // Surrounding double quotes are trimmed first. Parsing uses the thread's current
                // culture, so the same value can parse differently on machines with different
                // regional settings.
                if (!ParseDateString(value.Trim('\"'), culture, out var dateTime))
                {
                    throw new InvalidCastException(value + " cannot be converted into a date.");
                }


                if (!string.IsNullOrEmpty(format))
                {
                    return dateTime.ToString(format);
                }

                return dateTime.ToShortDateString();
            }


            return value;
        }

        private bool ParseDateString(string value, CultureInfo cultureInfo, out DateTime date)
        {
            return ParseDateString(value, cultureInfo, '\0', out date);
        }

        /// <summary>
        /// Tries each date/time pattern of the culture in turn, and the first exact match wins. The
        /// character '\0' means all patterns; any other character limits the search to the patterns
        /// for that standard format. Blank input returns false with date set to MinValue.
        /// </summary>
        private bool ParseDateString(string value, CultureInfo cultureInfo, char format, out DateTime date)
        {
            date = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string[] dateFormatPatterns;
            if (format == '\0')
            {
                dateFormatPatterns = cultureInfo.DateTimeFormat.GetAllDateTimePatterns();
            }
            else
            {
                dateFormatPatterns = cultureInfo.DateTimeFormat.GetAllDateTimePatterns(format);
            }

            foreach (var dateFormat in dateFormatPatterns)
            {
                if (DateTime.TryParseExact(value, dateFormat, cultureInfo, DateTimeStyles.None, out date))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds each brace pair, matching lazily, and returns only those that contain ':' as
        /// (name, format) pairs. For example, "{Date:yyyy}" gives ("Date", "yyyy"). Plain "{Name}"
        /// and escapes such as "{[cr]}" are not returned.
        /// </summary>
        private List<KeyValuePair<string, string>> GetPlaceholdersWithFormat(string value)
        {
            var result = new List<KeyValuePair<string, string>>();
            foreach (Match match in Regex.Matches(value, "{(.*?)}"))
            {
                if (match.Value.Contains(":"))
                {
                    // Split at the first ':' only, so a format that itself contains ':' (for
                    // example a time like HH:mm) is kept whole and the rebuilt key equals the
                    // match text.
                    var varParts = match.Value.Trim('{', '}').Split(new[] { ':' }, 2);
                    result.Add(new KeyValuePair<string, string>(varParts[0], varParts[1]));
                }
            }
            return result;
        }

        /// <summary>
        /// Fills this one field's placeholder. If the pattern has a formatted placeholder for the
        /// field, the first such placeholder is used, and only the exact text "{Name:format}" is
        /// replaced. Otherwise "{Name}" is replaced. For example, with Customer=North,
        /// "{Customer}_{DocNo}" becomes "North_{DocNo}". The value is formatted before the
        /// placeholder is searched, so an unparsable date throws even when the pattern does not use
        /// the field.
        /// </summary>
        private string ReplacePlaceholder(string pattern, Metadata metadata)
        {
            var fieldValue = FormatValue(metadata.FieldValue, metadata.FieldType);
            var matchKey = metadata.FieldName;

            var placeholder = GetPlaceholdersWithFormat(pattern).FirstOrDefault(e => e.Key == metadata.FieldName);
            if (placeholder.Value != null)
            {
                fieldValue = FormatValue(metadata.FieldValue, metadata.FieldType, placeholder.Value);
                matchKey = placeholder.Key + ":" + placeholder.Value;
            }

            pattern = pattern.Replace("{" + matchKey + "}", fieldValue);
            // The line-break and tab escapes are replaced on every call. They are already
            // converted after the first metadata field is processed.
            pattern = pattern.ReplaceInvariant("{[cr]}", "\r")
                .ReplaceInvariant("{[lf]}", "\n")
                .ReplaceInvariant("{[crlf]}", "\r\n")
                .ReplaceInvariant("{[tab]}", "\t");
            return pattern;
        }

        /// <summary>
        /// Merges the configured mappings with command-line overrides into "Name=Value" strings.
        /// Keys are case-sensitive, and a later entry with the same key replaces the earlier one.
        /// Each '#'-separated override must contain exactly one '='. Otherwise this throws, and
        /// ProcessConfiguration's general handler logs the error.
        /// </summary>
        private List<string> GetList(List<FieldMapping> source, string parameters)
        {
            var fields = new Dictionary<string, string>();
            foreach (var item in source)
            {
                fields[item.Name] = item.Value;
            }
            if (!string.IsNullOrWhiteSpace(parameters))
            {
                var searchParams = parameters.Split('#');
                foreach (var param in searchParams)
                {
                    var searchParts = param.Split('=');
                    if (searchParts.Length != 2)
                    {
                        throw new Exception("Invalid parameters passed from command line.");
                    }
                    fields[searchParts[0]] = searchParts[1];
                }
            }
            return fields.Select(kv => kv.Key + "=" + kv.Value).ToList();
        }

        /// <summary>
        /// Converts each legacy "*.config" file in the Migration subfolder into an XML profile with
        /// the same base name. Targets that already exist are skipped with a warning. Known
        /// settings are copied, unknown ones are ignored, and the source is renamed to ".done" so
        /// that it is not processed again. Returns true if at least one file was migrated. A value
        /// that fails to parse throws out of this method after the empty XML file was created, so a
        /// later run skips that file.
        /// </summary>
        public static bool MigrateConfiguration()
        {
            var didMigration = false;

            var migrationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter", "Migration");

            if (!Directory.Exists(migrationFolder))
            {
                return false;
            }

            foreach (var configFile in Directory.EnumerateFiles(migrationFolder, "*.config"))
            {
                var newConfigFile = Path.GetFileNameWithoutExtension(configFile) + ".xml";
                newConfigFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter", newConfigFile);

                if (File.Exists(newConfigFile))
                {
                    Program.Log.Warn("Configuration file " + newConfigFile + " already exists. Skipping migration of this file.");
                    continue;
                }

                didMigration = true;
                Program.Log.Info("Migrating configuration from " + configFile);

                if (!Directory.Exists(Path.GetDirectoryName(newConfigFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(newConfigFile));
                }

                // An empty profile file is created first and then loaded, so that the settings
                // below can be assigned through ConfigurationProfile and saved.
                SettingsProvider.CreateEmptyConfigurationFile(newConfigFile, "");

                var configProfile = new ConfigurationProfile(new SettingsProvider(newConfigFile).Configurations.Values.First());
                var doc = new XmlDocument();

                doc.Load(configFile);

                // Legacy settings are expected under this applicationSettings section. If the
                // section is missing, the new profile is saved with its default values.
                var node = doc.SelectSingleNode("/configuration/applicationSettings/Telmevio.DocuwareExporter.Properties.Settings");

                if (node != null)
                {
                    foreach (XmlNode setting in node.ChildNodes)
                    {

                        if (setting.NodeType == XmlNodeType.Comment)
                        {
                            continue;
                        }

                        // A node without a "name" attribute gives a null key, which matches no
                        // case and is ignored.
                        var key = setting.Attributes["name"]?.InnerText;
                        var value = setting.SelectSingleNode("value")?.InnerText;

                        switch (key)
                        {
                            case "DWOrganization":
                                configProfile.DWOrganization = value;
                                break;

                            case "DWServiceUrl":
                                configProfile.DWServiceUrl = value;
                                break;

                            case "DWUser":
                                configProfile.DWUser = value;
                                break;

                            case "DWPassword":
                                configProfile.DWPassword = value;
                                break;

                            case "DWArchivGuid":
                                // `Guid.Parse` and the `bool.Parse` and `Convert.ToInt32` calls
                                // below throw on malformed values. The exception ends the whole
                                // migration.
                                configProfile.DWArchivGuid = Guid.Parse(value);
                                break;

                            case "DWSearchDialog":
                                configProfile.DWSearchDialog = Guid.Parse(value);
                                break;

                            case "ExportMode":
                                configProfile.ExportMode = StringExtensions.ToEnumValue<ExportMode>(value);
                                break;

                            case "ExportTarget":
                                configProfile.ExportTarget = value;
                                break;

                            case "ExportPath":
                                configProfile.ExportPath = value;
                                break;

                            case "FileName":
                                configProfile.FileName = value;
                                break;

                            case "GroupFileNamePattern":
                                configProfile.GroupFileNamePattern = value;
                                break;

                            case "GroupPath":
                                configProfile.GroupPath = value;
                                break;

                            case "IndexFileMode":
                                configProfile.IndexFileMode = StringExtensions.ToEnumValue<IndexFileMode>(value);
                                break;

                            case "IndexFileNamePattern":
                                configProfile.IndexFileNamePattern = value;
                                break;

                            case "TemplateFile":
                                configProfile.TemplateFile = value;
                                break;

                            case "IndexFileDocumentTemplate":
                                configProfile.IndexFileDocumentTemplate = value;
                                break;

                            case "IndexFileRepetitionTemplate":
                                configProfile.IndexFileRepetitionTemplate = value;
                                break;

                            case "EnableStamps":
                                configProfile.EnableStamps = bool.Parse(value);
                                break;

                            case "DWStampName":
                                configProfile.DWStampName = value;
                                break;

                            case "StampBeforeExport":
                                configProfile.StampBeforeExport = bool.Parse(value);
                                break;

                            case "StampLayer":
                                configProfile.StampLayer = Convert.ToInt32(value);
                                break;

                            case "StampPosX":
                                configProfile.StampPosX = Convert.ToInt32(value);
                                break;

                            case "StampPosY":
                                configProfile.StampPosY = Convert.ToInt32(value);
                                break;

                            case "TiffCompression":
                                configProfile.TiffCompression = value;
                                break;

                            case "TiffResolution":
                                configProfile.TiffResolution = Convert.ToInt32(value);
                                break;

                            case "ExportCoverage":
                                configProfile.ExportCoverage = StringExtensions.ToEnumValue<ExportCoverage>(value);
                                break;

                            case "SectionIndex":
                                configProfile.SectionIndex = Convert.ToInt32(value);
                                break;

                            case "SqlConnectionString":
                                configProfile.SqlConnectionString = value;
                                break;

                            case "SqlSearchQuery":
                                configProfile.SqlSearchQuery = value;
                                break;

                            case "DWArchivFilter":
                                // The list is stored as serialized XML inside the value element.
                                // It is deserialized as an ArrayOfString and then split into field
                                // mappings.
                                if (setting.Attributes["serializeAs"].Value == "Xml")
                                {
                                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<string>), new XmlRootAttribute("ArrayOfString"));
                                    using (var reader = new StringReader(setting["value"].InnerXml))
                                    {
                                        configProfile.DWArchivFilter = MigrateFieldMapping((List<string>)serializer.Deserialize(reader));
                                    }
                                }
                                break;

                            case "DWArchivUpdateIndex":
                                if (setting.Attributes["serializeAs"].Value == "Xml")
                                {
                                    var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<string>), new XmlRootAttribute("ArrayOfString"));
                                    using (var reader = new StringReader(setting["value"].InnerXml))
                                    {
                                        configProfile.DWArchivUpdateIndex = MigrateFieldMapping((List<string>)serializer.Deserialize(reader));
                                    }
                                }
                                break;
                        }

                    }
                }

                configProfile.SaveConfiguration();
                File.Move(configFile, configFile + ".done");
            }

            return didMigration;
        }

        /// <summary>
        /// Each "Name=Value" string becomes a FieldMapping. An entry without '=' throws
        /// IndexOutOfRangeException, and for "a=b=c" the value is "b".
        /// </summary>
        private static List<FieldMapping> MigrateFieldMapping(List<string> collection)
        {
            var result = new List<FieldMapping>();
            foreach (var value in collection)
            {
                var values = value.Split('=');
                result.Add(new FieldMapping()
                {
                    Name = values[0],
                    Value = values[1]
                });
            }
            return result;
        }

        /// <summary>
        /// Lists only the top-level "*.xml" files in the application folder under
        /// CommonApplicationData, which is the same folder that bare names in the constructor
        /// resolve to.
        /// </summary>
        public static IEnumerable<string> GetConfigurationFiles()
        {
            return Directory.EnumerateFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "docXporter"), "*.xml");
        }
    }
}
