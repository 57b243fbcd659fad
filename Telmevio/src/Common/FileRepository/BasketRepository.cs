/*
 * Presents the documents of a DocuWare basket path as a sequence of files, with the class acting
 * as its own enumerator. GetEnumerator loads the documents through the proxy unless AddFile
 * already filled the cache. MoveNext and Current then walk that list one file at a time, using a
 * queue so that all files of a document come out before the position advances. StoreCurrent and
 * DeleteCurrent act on the document at the current position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmevio.Docuware;
using Telmevio.FileOperations;

namespace Telmevio.Common.FileRepository
{
  public class BasketRepository : IFileRepository, IEnumerable<TelmevioFile>, IEnumerator<TelmevioFile>
  {
    private string _path;
    private DocuwareProxyBase _docuwareProxy;
    private bool _mergeDocuments = false;
    private int _documentMinimumAge;
    private List<Document> _documentCache;
    private Queue<TelmevioFile> _currentDocumentFiles = new Queue<TelmevioFile>();
    /// <summary>
    /// Index into _documentCache; -1 means before the first document, because MoveNext increments
    /// before it compares.
    /// </summary>
    private int _position = -1;

    public BasketRepository(DocuwareProxyBase dwProxy, string path)
    {
      _path = path;
      _docuwareProxy = dwProxy;
    }

    public BasketRepository(DocuwareProxyBase dwProxy, string path, bool mergeDocuments, int documentMinimumAge = 0) : this(dwProxy, path)
    {
      _mergeDocuments = mergeDocuments;
      _documentMinimumAge = documentMinimumAge;
    }

    /// <summary>
    /// Fills the queue from the document's file names only when it is empty, then hands out one
    /// file per call.
    /// </summary>
    private TelmevioFile GetFile(Document document)
    {
      if (_currentDocumentFiles.Count == 0)
        document.Files.ForEach(f => _currentDocumentFiles.Enqueue(new TelmevioFile { Convertible = false, Path = Path.Combine(_path, f) }));

      return _currentDocumentFiles.Dequeue();
    }

    public void DeleteCurrent()
    {
      // Acts only once every queued file of the current document has been handed out.
      if (_currentDocumentFiles.Count > 0) return;

      _docuwareProxy.RemoveBasketDocument(_path, _documentCache[_position]);
    }

    public Dictionary<string, string> GetIndexData()
    {
      var indexData = new Dictionary<string, string>();
      if (_documentCache[_position].MetadataList != null)
      {
        foreach (Metadata md in _documentCache[_position].MetadataList)
        {
          // Keys get an "Index_" prefix, and the first non-blank value of a repeated field is
          // kept.
          var key = $"Index_{md.FieldName}";
          if (!string.IsNullOrWhiteSpace(md.FieldValue) && !indexData.ContainsKey(key))
            indexData.Add(key, md.FieldValue);
        }
      }

      return indexData;
    }

    public void AddFile(object document)
    {
      if (!(document is Document doc))
        return;

      if (_documentCache == null)
        _documentCache = new List<Document>();
      _documentCache.Add(doc);
    }

    public string StoreCurrent()
    {
      try
      {
        if (_documentCache == null)
          return string.Empty;

        _docuwareProxy.BasketStoreDocument(_path, _documentCache[_position]);
        // Emptying the queue lets the next MoveNext advance to the following document.
        _currentDocumentFiles.Clear();
        return "ok";
      }
      catch (Exception x)
      {
        throw new Exception(x.Message);
      }
    }
    #region Implementation of IEnumerable,IEnumerator

    public IEnumerator<TelmevioFile> GetEnumerator()
    {
      // A cache filled through AddFile skips the proxy load, and the position is not reset.
      if (_documentCache != null && _documentCache.Count > 0)
        return this;

      if (_docuwareProxy == null)
        throw new NullReferenceException("DocuwareProxy must not be null.");

      if (string.IsNullOrWhiteSpace(_path))
        throw new NullReferenceException("Path must not be null or empty.");

      if (_documentCache == null)
        _documentCache = new List<Document>();
      _documentCache = _docuwareProxy.GetBasketDocuments(_path, _mergeDocuments, _documentMinimumAge);

      // Registers the raw file names, not their path-combined form.
      foreach (var file in _documentCache.SelectMany(document => document.Files))
        FileSystem.ProtectedTemporaryFiles.Add(file);

      return this;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public void Dispose()
    {
    }

    public bool MoveNext()
    {
      // For a document with two files, MoveNext moves to index 0, and the first Current queues
      // both files and returns one. The next MoveNext stays at 0, and the next Current returns the
      // second file. The MoveNext after that moves to 1.
      if (_currentDocumentFiles.Count == 0)
        _position++;

      return (_position < _documentCache.Count);
    }

    public void Reset()
    {
      _position = -1;
      _currentDocumentFiles.Clear();
    }

    public TelmevioFile Current
    {
      // Each read dequeues, so reading Current twice without calling MoveNext yields two different
      // files.
      get { return GetFile(_documentCache[_position]); }
    }

    Object IEnumerator.Current
    {
      get { return Current; }
    }
    #endregion
  }
}
