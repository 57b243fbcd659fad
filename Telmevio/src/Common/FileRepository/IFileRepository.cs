using System.Collections.Generic;

namespace Telmevio.Common.FileRepository
{
    /// <summary>
    /// A source or target of files that is enumerated file by file.
    /// </summary>
    public interface IFileRepository : IEnumerable<TelmevioFile>, IEnumerator<TelmevioFile>
    {
        /// <summary>
        /// Deletes the document of the current file from the repository.
        /// </summary>
        void DeleteCurrent();

        /// <summary>
        /// Returns the index data of the current document.
        /// </summary>
        Dictionary<string, string> GetIndexData();

        /// <summary>
        /// Adds a document to the repository.
        /// </summary>
        void AddFile(object document);

        /// <summary>
        /// Stores the current document in the repository.
        /// </summary>
        string StoreCurrent();
    }
}
