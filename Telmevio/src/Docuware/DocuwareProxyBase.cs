using Telmevio.Common;
using Telmevio.Common.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;


namespace Telmevio.Docuware
{
    /// <summary>
    /// This class acts as a basis for an abstract proxy to a docuware server. Its functionality is splitted into
    /// an admin, search, document and webbasket implementation.
    /// </summary>
    public abstract class DocuwareProxyBase : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool). Later calls do nothing.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Lowercase extensions with a leading dot. GetVirtualExtension lowercases file extensions
        /// before looking them up here. Changing the list changes which multi-file documents report
        /// "pdf" rather than "zip".
        /// </summary>
        public static List<string> ConvertibleTypes = new List<string> { ".tif", ".tiff", ".dwtiff", ".pdf" };

        private List<Document> _lockedDocumentsOld;

        protected List<Document> LockedDocumentsOld
        {
            // Created on first access, so subclasses never see null.
            get { return _lockedDocumentsOld ?? (_lockedDocumentsOld = new List<Document>()); }
        }

        /// <summary>
        /// Static and resolved in this class, so every subclass logs under the DocuwareProxyBase
        /// logger.
        /// </summary>
        protected static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Dictionary<Guid, MetadataCollection> _predefinedSearchCriteria;

        public Dictionary<Guid, MetadataCollection> PredefinedSearchCriteria
        {
            // Created on first access, so the getter never returns null.
            get { return _predefinedSearchCriteria ?? (_predefinedSearchCriteria = new Dictionary<Guid, MetadataCollection>()); }
        }

        #region connection properties
        public string DocuwareServer { get; set; }
        public int DocuwareServerPort { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Organization { get; set; }
        public bool IsCustomLogin
        {
            get
            {
                // True only when server and organization are non-blank and the port is positive; a
                // port of 0 gives false. UserName and Password are not checked.
                return !string.IsNullOrWhiteSpace(DocuwareServer) && DocuwareServerPort > 0 && !string.IsNullOrWhiteSpace(Organization);
            }
        }

        public bool IsProxyFailure { get; set; }

        #endregion

        #region methods

        #region Document related methods

        /// <summary>
        /// Stores a number of documents in the docuware server (simple store function).
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="documents"></param>
        /// <returns></returns>
        public virtual List<int> StoreDocument(Guid fileCabinetGuid, List<Document> documents)
        {
            // An empty Guid is reported as ArgumentNullException, not ArgumentException.
            if (fileCabinetGuid == Guid.Empty)
                throw new ArgumentNullException("fileCabinetGuid");
            if (documents == null)
                throw new ArgumentNullException("documents");
            List<int> retVal = new List<int>();
            // Documents are stored one by one, in list order, and the ids come back in the same
            // order. If one store throws, the earlier ones stay stored and the exception
            // propagates. Null entries are passed on to the single overload.
            foreach (Document document in documents)
            {
                retVal.Add(StoreDocument(fileCabinetGuid, document));
            }
            return retVal;
        }

        /// <summary>
        /// Stores or updates metadata and but does not create a new version
        /// </summary>
        /// <param name="document"></param>
        /// <returns>Returns the document id.</returns>
        public abstract int StoreDocument(Guid fileCabinetGuid, Document document);

        /// <summary>
        /// Stores a new version of a document to the repository.
        /// </summary>
        /// <param name="fileCabinetGuid">Target file cabinet guid</param>
        /// <param name="document">Document info to be stored.</param>
        /// <param name="versionInfo">The version of the new document</param>
        /// <returns>Returns the document id of the newly stored document.</returns>
        /// <exception cref="ApplicationException">Thrown if the document's version is bad or if the storage fails.</exception>
        public abstract int StoreDocumentVersion(Guid fileCabinetGuid, Document document, DocumentVersion versionInfo);

        /// <summary>
        /// Gets the current document version of the given document.
        /// </summary>
        /// <param name="fileCabinetGuid">FileCabinet Guid.</param>
        /// <param name="documentId">The document Id.</param>
        /// <returns>The current version of the document.</returns>
        public abstract DocumentVersion GetCurrentDocumentVersion(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Attaches documents from disk to the docuware repository. This method will
        /// simply set the metadata and write the system pointers to the docuware file.
        /// It actually does not store the document in the docuware resource functionality.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="documents"></param>
        public virtual void AttachDocuments(Guid fileCabinetGuid, List<Document> documents)
        {
            // An empty Guid is reported as ArgumentNullException.
            if (fileCabinetGuid == Guid.Empty)
                throw new ArgumentNullException("fileCabinetGuid");
            if (documents == null)
                throw new ArgumentNullException("documents");
            // Attaches in list order. If one attach throws, the earlier ones stay attached and the
            // exception propagates.
            foreach (Document document in documents)
            {
                AttachDocument(fileCabinetGuid, document);
            }

        }

        /// <summary>
        /// Attaches one single document to the docuware repository. This method will
        /// simply set the metadata and write the system pointers to the docuware file.
        /// It actually does not store the document in the docuware resource functionality.
        /// </summary>
        /// <param name="document"></param>
        public abstract void AttachDocument(Guid fileCabinetGuid, Document document);

        /// <summary>
        /// Searches for documents in the docuware repository.
        /// </summary>
        /// <param name="searchCriteria">Collection of key value pairs for the search.</param>
        /// <param name="searchMode">Specifies, how different values are combined.</param>
        /// <returns>Returns found documents.</returns>
        public abstract List<Document> SearchFileCabinet(Guid fileCabinetGuid, MetadataCollection searchCriteria, SearchMode searchMode);

        /// <summary>
        /// (experimental) Searches for documents in the docuware repository. This overload is a bit faster than the previous (Docuware api provided).
        /// </summary>
        /// <param name="searchCriteria">Collection of key value pairs for the search.</param>
        /// <param name="searchMode">Specifies, how different values are combined.</param>
        /// <param name="extensionFieldName">Contains the database name of the file-extension field.</param>
        /// <param name="showCheckedOutDocuments">Whether to show checked out documents in the search result.</param>
        /// <returns>Returns found documents.</returns>
        public abstract List<Document> SearchFileCabinetFast(Guid fileCabinetGuid, MetadataCollection searchCriteria, SearchMode searchMode, string extensionFieldName, bool showCheckedOutDocuments, int maxResults, bool lessdata = false);

        /// <summary>
        /// (experimental) Searches for documents in the docuware repository. This overload is a bit faster than the previous (Docuware api provided).
        /// </summary>
        /// <param name="searchCriteria">Collection of key value pairs for the search.</param>
        /// <param name="searchMode">Specifies, how different values are combined.</param>
        /// <param name="extensionFieldName">Contains the database name of the file-extension field.</param>
        /// <param name="showCheckedOutDocuments">Whether to show checked out documents in the search result.</param>
        /// <returns>Returns found documents.</returns>
        public abstract List<Document> SearchFileCabinetFast(Guid fileCabinetGuid, Guid dialogGuid, MetadataCollection searchCriteria, SearchMode searchMode, string extensionFieldName, bool showCheckedOutDocuments, int maxResults, bool lessdata = false);

        /// <summary>
        /// Searches for documents by Id.
        /// </summary>
        /// <param name="fileCabinetGuid">Full qualified name of the file cabinet.</param>
        /// <param name="documentId">Docuware internal Id of the document.</param>
        /// <returns>Returns a List of documents in a MetadataCollection. Mostly one element.</returns>
        public virtual List<Document> GetDocumentsFromFileCabinet(Guid fileCabinetGuid, int documentId)
        {
            var metadataSearch = new MetadataCollection();
            // Searches the DWDOCID field for the id as text, e.g. 42 becomes "42".
            metadataSearch.SetValue("DWDOCID", Convert.ToString(documentId), true);
            return SearchFileCabinet(fileCabinetGuid, metadataSearch, SearchMode.And);
        }

        /// <summary>
        /// Gets a document from the file cabinet using the document id.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="documentId"></param>
        /// <returns>Fully populated document object, including files and checkout states.</returns>
        public abstract Document GetDocumentFromFileCabinet(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Changes the metadata of the specified list of documents.
        /// </summary>
        /// <param name="documents"></param>
        public virtual void ModifyDocumentMetadata(Guid fileCabinetGuid, List<Document> documents)
        {
            if (documents == null)
                throw new ArgumentNullException("documents");
            // Null entries are skipped here, while the single-document overload throws on null.
            foreach (Document document in documents)
                if (document != null)
                    ModifyDocumentMetadata(fileCabinetGuid, document);
        }

        /// <summary>
        /// Changes the metadata a specific document
        /// </summary>
        /// <param name="document"></param>
        public virtual void ModifyDocumentMetadata(Guid fileCabinetGuid, Document document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            // Always passes an empty dialog id to the abstract overload.
            ModifyDocumentMetadata(fileCabinetGuid, document.DocumentId, document.MetadataList, "");
        }

        /// <summary>
        /// Changes the metadata of a specified document. It does not create a new version.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="documentId"></param>
        /// <param name="metadataCollection"></param>
        public abstract void ModifyDocumentMetadata(Guid fileCabinetGuid, int documentId, MetadataCollection metadataCollection, string dialogId = "");

        /// <summary>
        /// Updates a document by storing a new version to the docuware file from files from disk.
        /// Only the specified version (increment) is kept, all other versions must not be provided. 
        /// The update mode determines what files from the supplied list of documents are kept 
        /// in the new version. The other files will be deleted.
        /// </summary>
        /// <param name="document">A Document instance holding the id, all file names and versioning info.</param>
        /// <param name="updateMode">Specifies, if one, more or no files from the original document shall be preserved.</param>
        /// <returns>Returns the id of the stored document.</returns>
        public abstract int UpdateDocument(Guid fileCabinetGuid, Document document, UpdateMode updateMode);

        /// <summary>
        /// Exports a single document to a given destination directory.
        /// </summary>
        /// <param name="document"></param>
        /// <returns>Returns a list (usually one element) of paths where the exported file(s) are stored on disk.</returns>
        public abstract List<TelmevioFile> ExportDocument([NotNullAttribute]Document document, string destinationDirectory);

        /// <summary>
        /// Exports a single document to a given destination directory.
        /// </summary>
        /// <param name="document"></param>
        /// <returns>Returns a list (usually one element) of paths where the exported file(s) are stored on disk.</returns>
        public abstract List<TelmevioFile> ExportDocument(Guid fileCabinetGuid, int documentId, string destinationDirectory);

        /// <summary>
        /// Exports a single document to a given destination directory. Additionally exports all annotations as files to the fs directory.
        /// </summary>
        /// <param name="document"></param>
        /// <returns>Returns the path of the temporary file containing the supplied document.</returns>
        public abstract string ExportDocumentWithAnnotations(Guid fileCabinetGuid, int documentId, bool keepAnnotations = true);

        /// <summary>
        /// Exports a single document to a given destination directory. Additionally exports all annotations as files to the fs directory.
        /// </summary>
        /// <param name="document"></param>
        /// <returns>Returns the path of the temporary file containing the supplied document.</returns>
        public abstract string ExportWebBasketDocumentWithAnnotations(Guid basketGuid, int documentId, bool keepAnnotations = true);

        #endregion Document related methods

        #region Create metadata lists

        /// <summary>
        /// Creates a new MetadataCollection containing all possible metadata for a specific file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <returns>Returns an (empty) metadata list of all the fields of the given file cabinet.</returns>
        public abstract MetadataCollection NewMetadataList(Guid fileCabinetGuid);

        /// <summary>
        /// Creates a new MetadataCollection filled with values from a dictionary. Only fields defined by
        /// file cabinet are included in the metadata list.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="source"></param>
        /// <returns>Returns a fully filled (with values) metadata list of the file cabinet's field from the supplied dictionary.</returns>
        public abstract MetadataCollection GetMetadataListFromCollection(Guid fileCabinetGuid, Dictionary<string, string> source);

        #endregion

        #region Store DB records.

        /// <summary>
        /// Stores only the information from a MetadataCollection as a new DB record.
        /// </summary>
        /// <param name="metadataCollection"></param>
        /// <returns>Returns the id of the newly created DB record.</returns>
        public abstract int StoreDbRecord(Guid fileCabinetGuid, MetadataCollection metadataCollection);

        #endregion Store DB records.

        #region document info related methods
        /// <summary>
        /// Locks a document in a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        public abstract void LockDocument(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Locks a document in a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="document">Contains the fields FileCabinetGuid and Id.</param>
        [Obsolete("Please use LockDocument(Guid, int) instead.", true)]
        public void LockDocument(Document document)
        {

        }

        /// <summary>
        /// Unlocks a document in a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        public abstract void UnlockDocument(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Unlocks a document in a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="document">Contains the fields FileCabinetGuid and Id.</param>
        [Obsolete("Please use UnlockDocument(Guid, int) instead.", true)]
        public void UnlockDocument(Document document)
        {

        }

        /// <summary>
        /// Checks whether a specific document is locked in a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        /// <returns>Returns the lock state of the document.</returns>
        public abstract bool IsDocumentLocked(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Checks whether a specific document is checked out in a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        /// <returns>Returns the check out state of the document.</returns>
        public abstract bool IsDocumentCheckedOut(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Checks out (locks) a document in a file cabinet for editing.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        public abstract void CheckoutDocument(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Checks in (unlocks) a document in a file cabinet after editing.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        public abstract void CheckinDocument(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Deletes a single document from a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="documentId">Identifies the document.</param>
        public abstract void DeleteDocument(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Deletes a single document from a file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid">Defines the file cabinet.</param>
        /// <param name="document">Contains the fields FileCabinetGuid and Id.</param>
        public virtual void DeleteDocument(Guid fileCabinetGuid, Document document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            // Only DocumentId is used. The cabinet comes from the argument, not from
            // document.FileCabinetGuid.
            DeleteDocument(fileCabinetGuid, document.DocumentId);
        }
        #endregion

        #region webbasket methods
        /// <summary>
        /// Stores a single document to a webbasket.
        /// </summary>
        /// <param name="webBasketGuid">Defines the webbasket.</param>
        /// <param name="document">Defines the document which will be stored.</param>
        /// <returns>Returns the document Id of the stored document.</returns>
        public abstract int WebBasketStoreDocument(Guid webBasketGuid, Document document);

        /// <summary>
        /// Stores a list of documents to a webbasket.
        /// </summary>
        /// <param name="webBasketGuid">Defines the webbasket.</param>
        /// <param name="document">Defines the list of documents which will be stored.</param>
        public virtual int WebBasketStoreDocument(Guid webBasketGuid, List<Document> documents)
        {
            // An empty Guid is reported as ArgumentNullException.
            if (webBasketGuid == Guid.Empty)
                throw new ArgumentNullException("webBasketGuid");
            if (documents == null)
                throw new ArgumentNullException("documents");
            foreach (Document document in documents)
                WebBasketStoreDocument(webBasketGuid, document);
            // Always returns 0. The ids returned by the single-document overload are discarded.
            return 0;
        }

        public abstract List<Document> GetWebBasketDocuments(Guid webBasketGuid, int documentMinimumAge = 0);

        public abstract List<TelmevioFile> ExportWebBasketDocument(Document document, string destinationDirectory);

        public abstract void RemoveWebBasketDocument(Document document);
        #endregion

        #region helper methods
        /// <summary>
        /// Gets the current session info.
        /// </summary>
        /// <returns>Returns session info of current connection.</returns>
        public abstract SessionInfo GetSessionInfo();

        /// <summary>
        /// Gets all predfined dialog fields and their values and stores them in a dictionary.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="dialogGuid"></param>
        /// <returns></returns>
        public abstract MetadataCollection GetPredefinedDialogValues(Guid fileCabinetGuid, Guid dialogGuid);

        /// <summary>
        /// Provides all possible values for a given predefined field ignoring user rights
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="dialogGuid"></param>
        /// <param name="field"></param>
        /// <param name="presetValues"></param>
        /// <returns>Returns all possible values for a given field which is used in a search dialog.
        /// Predefined field values may constrain the actual choice.</returns>
        public abstract List<string> GetSelectList(Guid fileCabinetGuid, Guid dialogGuid, string field, MetadataCollection presetValues, bool isSelective);

        /// <summary>
        /// Provides existing file cabinets
        /// </summary>
        /// <returns>Returns all file cabinets for a connection.</returns>
        public abstract List<DocuwareFileCabinet> GetFileCabinets(bool addEmptyEntry = false);

        /// <summary>
        /// Provides existing file cabinets
        /// </summary>
        /// <returns>Returns all file cabinets for a connection.</returns>
        public abstract List<DocuwareWebBasket> GetWebBaskets(bool addEmptryEntry = false);

        
        /// <summary>
        /// Provide the fields list of a specific file cabinet
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <returns>Returns all possible fields belonging to the supplied file cabinet.</returns>
        public abstract List<DocuwareField> GetFields(Guid fileCabinetGuid);

        public abstract List<DocuwareField> GetDialogFields(Guid fileCabinetGuid, Guid dialogGuid);

        public abstract List<DocuwareField> GetDialogFields(string fileCabinetId, string dialogId);

        /// <summary>
        /// Initializes the Docuware Proxy connection with parameters from settings (app.config).
        /// </summary>
        public abstract void InitializeConnectionSettings();

        /// <summary>
        /// Checks, if a file cabinet has a fulltext enabled.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <returns></returns>
        public abstract bool GetFileCabinetHasFulltext(Guid fileCabinetGuid);

        /// <summary>
        /// Gets the fulltext of a document on a file cabinet with a fulltext enabled.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public virtual string GetDocumentFulltext(Guid fileCabinetGuid, Document document)
        {
            if (document == null)
                throw new ArgumentNullException("document");
            // Only DocumentId is used. The cabinet comes from the argument.
            return GetDocumentFulltext(fileCabinetGuid, document.DocumentId);
        }

        /// <summary>
        /// Gets the fulltext of a document on a file cabinet with a fulltext enabled.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public abstract string GetDocumentFulltext(Guid fileCabinetGuid, int documentId);

        /// <summary>
        /// Gets a list of rights in the appliation for the applications username with a global context (no file cabinet and document specified).
        /// </summary>
        /// <returns></returns>
        public abstract List<Rights> GetRights(Guid fileCabinetGuid, int documentId = 0);

        /// <summary>
        /// Determines if a specified application has a specific right with the specified context.
        /// </summary>
        /// <param name="Guid"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public bool HasRight(Rights right, Guid fileCabinetGuid, int documentId = 0)
        {
            // Calls GetRights on every check. When testing several rights, fetch the list once
            // instead.
            return GetRights(fileCabinetGuid, documentId).Contains(right);
        }

        /// <summary>
        /// Checks the users rights for a given guid.
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public abstract List<Rights> GetRights(string guid, int documentId = 0);

        /// <summary>
        /// Determines if a specified application has a specific right with the specified context.
        /// </summary>
        /// <param name="Guid"></param>
        /// <param name="documentId"></param>
        /// <returns></returns>
        public bool HasRight(Rights right, string guid, int documentId = 0)
        {
            // Calls GetRights on every check. When testing several rights, fetch the list once
            // instead.
            return GetRights(guid, documentId).Contains(right);
        }


        /// <summary>
        /// Moves the decimal point of a given value to the right.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns>Returns a value with the decimal point moved to the right.</returns>
        protected string MoveDecimals(string value, int decimalPlaces)
        {
            // Parsed with the current culture. A null string gives 0, and non-numeric text throws
            // FormatException.
            decimal oldValue = Convert.ToDecimal(value);
            int powerOf = 1;
            // For decimalPlaces of zero or less, the factor stays 1 and the value only loses its
            // fraction.
            if (decimalPlaces > 0)
                powerOf = (10).Pow(decimalPlaces);
            // Truncates toward zero: "12.345" with 2 gives "1234", and "-1.239" with 2 gives
            // "-123".
            return Convert.ToString(decimal.Truncate(oldValue * powerOf));
        }


        /// <summary>
        /// Moves the decimal point of a given value to the left.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="decimalPlaces"></param>
        /// <returns>Returns a value with the decimal point moved to the left.</returns>
        protected string MoveDecimalSeparatorLeft(decimal value, int decimalPlaces)
        {
            int powerOf = 1;
            if (decimalPlaces > 0)
                powerOf = (10).Pow(decimalPlaces);
            // The fraction is dropped before dividing: 1234.9 with 2 gives 1234 / 100 = 12.34. The
            // output uses the current culture's decimal separator.
            return Convert.ToString(decimal.Truncate(value) / powerOf);
        }

        #endregion

        #endregion

        public static string GetVirtualExtension(IList<string> filesList)
        {
            // filesList must not be null. An empty list gives an empty string.
            if (filesList.Count == 0)
                return String.Empty;
            var extension = String.Empty;
            // A single file keeps its own extension, lowercased: "a.TIF" gives "tif", and a file
            // without an extension gives an empty string. Several files give "pdf" when all are in
            // ConvertibleTypes, else "zip".
            if (filesList.Count == 1)
            {
                var ext = Path.GetExtension(filesList[0]) ?? String.Empty;
                ext = ext.ToLowerInvariant();
                if (ext.Length > 0)
                    extension = ext;
            }
            else
                extension = filesList.All(f => ConvertibleTypes.Contains((Path.GetExtension(f) ?? String.Empty).ToLowerInvariant())) ? ".pdf" : ".zip";
            // Returned without the leading dot.
            return extension.TrimStart('.');
        }

        #region Public Members

        public abstract bool SearchValuesRequireQuoting
        {
            get;
        }

        public abstract bool IsConnected
        {
            get;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Loggs in with the specified credentials.
        /// </summary>
        /// <param name="organisation">Specifies the docuware organisation to use. Use empty string (""), if no organisation is specified in docuware server settings.</param>
        public abstract void Login(string organisation = "");

        /// <summary>
        /// Logs out of the docuware server.
        /// </summary>
        public abstract void Logout();

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            // Keeps any subclass finalizer from running after an explicit Dispose.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Subclasses override this, release their own resources, and then call the base. The
            // base itself releases nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                }

                _disposed = true;
            }
        }


        #endregion

        public abstract string GetTextualSearchPattern();

        public abstract string GetSimpleNumericSearchPattern();

        public abstract string GetRangeNumericSearchPattern();

        public abstract string GetSimpleDateSearchPattern();

        public abstract string GetRangeDateSearchPattern();


        /// <summary>
        /// Provides all possible values for a given predefined field ignoring user rights
        /// </summary>
        /// <param name="fileCabinetId"></param>
        /// <param name="dialogId"></param>
        /// <param name="field"></param>
        /// <param name="presetValues"></param>
        /// <returns>Returns all possible values for a given field which is used in a search dialog.
        /// Predefined field values may constrain the actual choice.</returns>
        public abstract List<string> GetSelectList(string fileCabinetId, string dialogId, string field, MetadataCollection presetValues, bool isSelective);

        /// <summary>
        /// Determines, if versioning is activated for the supplied file cabinet.
        /// </summary>
        /// <param name="fileCabinetGuid"></param>
        /// <returns>True, if versioning is defined for the given file cabinet.</returns>
        public abstract bool IsVersioningActivated(Guid fileCabinetGuid);

        /// <summary>
        /// Returns the version history of the document.
        /// </summary>
        /// <param name="fileCabinetGuid">File cabinet containing the requested document.</param>
        /// <param name="documentId">The id of the requested document.</param>
        /// <returns></returns>
        public abstract List<Document> GetDocumentVersionHistory(Guid fileCabinetGuid, int documentId);
    }
}
