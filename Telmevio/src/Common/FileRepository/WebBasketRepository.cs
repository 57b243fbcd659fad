/*
 * Hands out the files of the documents in a web basket one at a time, and can store the current
 * document to the basket or remove it from the basket. The class is its own enumerator.
 * GetEnumerator fills _documentCache from the proxy, unless AddFile has already filled it, and
 * returns this. MoveNext moves _position on only when _currentDocumentFiles is empty, and each
 * read of Current dequeues one file through GetFile, which refills the queue from the document at
 * _position. For that reason Current must be read exactly once per MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmevio.Docuware;

namespace Telmevio.Common.FileRepository
{
    /// <summary>
    /// Represents a common interface for accessing files.
    /// </summary>
    public class WebBasketRepository : IFileRepository
    {
        #region private members & fields

        /// <summary>
        /// When true, GetFile takes the paths already held in Document.Files instead of exporting
        /// the document. The constructors with an export format always pass false.
        /// </summary>
        private readonly bool _isTargetRepository;

        private readonly Guid _webBasketGuid;

        private readonly DocuwareProxyBase _docuwareProxy;

        /// <summary>
        /// Original exports through ExportWebBasketDocument. Any other format uses the annotated
        /// export, and AnnotatedPdf is the only format that passes true for keepAnnotations.
        /// </summary>
        private DocumentExportFormat _exportFormat = DocumentExportFormat.Original;
        /// <summary>
        /// Files of the document at _position that have not been handed out yet. An empty queue is
        /// what lets MoveNext move to the next document.
        /// </summary>
        private Queue<TelmevioFile> _currentDocumentFiles = new Queue<TelmevioFile>();
        private List<Document> _documentCache = null;

        /// <summary>
        /// Starts at -1, so the first MoveNext lands on index 0.
        /// </summary>
        private int _position = -1;

        /// <summary>
        /// Passed unchanged to GetWebBasketDocuments as documentMinimumAge.
        /// </summary>
        private int _documentMinimumAge = 0;

        #endregion

        #region public members & fields

        /// <summary>
        /// When set, GetEnumerator keeps only documents whose IsIntellixGreen is true.
        /// </summary>
        public bool IntellixGreenOnly
        {
            get; set;
        }

        #endregion

        #region ctor

        public WebBasketRepository(DocuwareProxyBase dwProxy, System.Guid webBasketGuid) : this(dwProxy, webBasketGuid, false)
        {

        }

        public WebBasketRepository(DocuwareProxyBase dwProxy, System.Guid webBasketGuid, DocumentExportFormat exportFormat) : this(dwProxy, webBasketGuid, false)
        {
            _exportFormat = exportFormat;
            _documentMinimumAge = 0;
        }

        public WebBasketRepository(DocuwareProxyBase dwProxy, System.Guid webBasketGuid, DocumentExportFormat exportFormat, int documentMinimumAge) : this(dwProxy, webBasketGuid, false)
        {
            _exportFormat = exportFormat;
            _documentMinimumAge = documentMinimumAge;
        }

        /// <summary>
        /// Creates a new FileRepository object.
        /// </summary>
        /// <param name="dwProxy">DocuwareProxy instance with an initialized connection.</param>
        /// <param name="webBasketGuid">Guid of the webbasket to use as input.</param>
        /// <param name="isTarget">If true the files are expected to be stored in a webbasket.</param>
        public WebBasketRepository(DocuwareProxyBase dwProxy, Guid webBasketGuid, bool isTarget, int documentMinimumAge = 0)
        {
            _webBasketGuid = webBasketGuid;
            _docuwareProxy = dwProxy;
            _isTargetRepository = isTarget;
            _documentMinimumAge = documentMinimumAge;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Removes the document only once all of its queued files have been read through Current.
        /// Called while files are still pending, it does nothing.
        /// </summary>
        public void DeleteCurrent()
        {
            var currentDoc = _documentCache[_position];
            if (_currentDocumentFiles != null && _currentDocumentFiles.Count <= 0)
            {
                _docuwareProxy.RemoveWebBasketDocument(currentDoc);
            }
        }

        /// <summary>
        /// Keys are built as "Index_" plus the field name. Blank values are skipped, and the first
        /// value of a repeated field name wins: fields A="x", A="y" and B="" give {Index_A: "x"}.
        /// </summary>
        public Dictionary<string, string> GetIndexData()
        {
            var currentDoc = _documentCache[_position];
            var retVal = new Dictionary<string, string>();
            if (currentDoc.MetadataList != null)
            {                
                foreach (var field in currentDoc.MetadataList)
                    if(!string.IsNullOrWhiteSpace(field.FieldValue) && !retVal.ContainsKey($"Index_{field.FieldName}"))
                        retVal.Add($"Index_{field.FieldName}", field.FieldValue);
            }
            return retVal;
        }

        /// <summary>
        /// Anything that is not a Document is ignored. Once the cache holds a document,
        /// GetEnumerator returns the cache as it is and does not query the proxy.
        /// </summary>
        public void AddFile(object document)
        {
            var doc = document as Document;
            if (doc == null)
                return;
            if (_documentCache == null)
                _documentCache = new List<Document>();
            _documentCache.Add(doc);
        }

        /// <summary>
        /// This stores the current pointer document to a webbasket.
        /// </summary>
        /// <returns></returns>
        public string StoreCurrent()
        {
            try
            {
                // Returns an empty string when nothing is cached, and "ok" after a successful
                // store.
                if (_documentCache == null)
                    return string.Empty;
                
                _docuwareProxy.WebBasketStoreDocument(_webBasketGuid, _documentCache[_position]);

                return "ok";
            }
            catch (Exception ex)
            {
                // Only the message is carried over. The original exception type and stack trace
                // are not.
                throw new Exception(ex.Message);
            }
        }

        #endregion

        #region enumerable implementation

        private TelmevioFile GetFile(int currentPosition)
        {
            var currentDoc = _documentCache[currentPosition];

            // The queue is refilled only when it is empty, so each document is exported once even
            // though its files are dequeued over several reads of Current.
            if (_currentDocumentFiles.Count == 0)
            {
                if (_isTargetRepository)
                {
                    currentDoc.Files.ForEach((f) => _currentDocumentFiles.Enqueue(new TelmevioFile { Path = f }));
                }
                else {
                    
                    var files = new List<TelmevioFile>();
                    if(_exportFormat == DocumentExportFormat.Original)
                    {
                        // The destination directory is passed as null.
                        files = _docuwareProxy.ExportWebBasketDocument(currentDoc, null);
                    }
                    else
                    {
                        files = new List<TelmevioFile> { _docuwareProxy.ExportWebBasketDocumentWithAnnotations(_webBasketGuid, currentDoc.DocumentId, _exportFormat == DocumentExportFormat.AnnotatedPdf) }; 
                    }
                    foreach (var file in files) {
                        // Each exported file is added to ProtectedTemporaryFiles before it is
                        // queued.
                        Telmevio.Common.FileSystem.ProtectedTemporaryFiles.Add(file);
                        _currentDocumentFiles.Enqueue(file);
                    }
                }

            }
            return _currentDocumentFiles.Dequeue();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Does not reset _position or the file queue. A second enumeration continues where the
        /// first one stopped unless Reset is called.
        /// </summary>
        public IEnumerator<TelmevioFile> GetEnumerator()
        {

            if (_documentCache != null && _documentCache.Count > 0)
                return this;

            if (_docuwareProxy == null)
                throw new NullReferenceException("DocuwareProxy must not be null.");
            if (_webBasketGuid == Guid.Empty)
                throw new InvalidOperationException("Please provide a not empty WebBasket-Guid");
            if (_documentCache == null)
                _documentCache = new List<Document>();
            if (IntellixGreenOnly)
                _documentCache = _docuwareProxy.GetWebBasketDocuments(_webBasketGuid, _documentMinimumAge).Where((f) => f.IsIntellixGreen).ToList();
            else
                _documentCache = _docuwareProxy.GetWebBasketDocuments(_webBasketGuid, _documentMinimumAge);

           
            return this;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Trace for a document with two files: the first call moves to index 0. Current queues
        /// both files and dequeues one, leaving one. The next call sees one file pending and stays
        /// on index 0. After the second read the queue is empty, so the following call moves to
        /// index 1.
        /// </summary>
        public bool MoveNext()
        {
            if (_currentDocumentFiles.Count == 0)
                _position++;
            return _position < _documentCache.Count;
        }

        /// <summary>
        /// Clearing the queue is required, because otherwise MoveNext would keep serving the old
        /// document's leftover files instead of moving on.
        /// </summary>
        public void Reset()
        {
            _position = -1;
            _currentDocumentFiles.Clear();
        }

        /// <summary>
        /// Each read dequeues a file, so reading Current twice skips a file.
        /// </summary>
        public TelmevioFile Current => GetFile(_position);

        object IEnumerator.Current => Current;

        #endregion
    }
}
