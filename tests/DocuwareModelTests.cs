/*
 * Unit tests for the metadata model, document versions, document identity and ordering, the proxy
 * base's own helpers and the web-basket file repository. The metadata tests build collections from
 * "name=value" strings and then run several operations on the same instance in turn, so each
 * assertion depends on the state the earlier steps left behind. The proxy and repository tests use
 * Moq mocks of the abstract proxy. Set-up members return canned values, and where CallBase is on,
 * the base class's own code runs around them. The repository tests rely on the shared
 * FileSystem.ProtectedTemporaryFiles set and clear it at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Moq;
using Telmevio.Common;
using Telmevio.Common.FileRepository;
using Telmevio.Docuware;
using Xunit;

namespace Telmevio.Tests
{
    public class DocuwareModelTests
    {
        /// <summary>
        /// Fills a new collection through SetValues. As the first test shows, only the first '='
        /// splits a pair, so "B=x=y" yields the value "x=y".
        /// </summary>
        private static MetadataCollection Collection(params string[] pairs)
        {
            var collection = new MetadataCollection();
            collection.SetValues(pairs.ToList());
            return collection;
        }

        [Fact]
        public void MetadataCollectionSetsAddsAndMerges()
        {
            var collection = Collection("A=1", "B=x=y");
            Assert.Equal("x=y", collection["B"].FieldValue);
            // With false as the third argument, SetValue on an absent name does not add it.
            collection.SetValue("C", "3", false);
            Assert.False(collection.Contains("C"));
            // A string without any '=' is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => collection.SetValues(new List<string> { "novalue" }));

            // Adding a duplicate name without the second argument keeps the existing value "1".
            // With true (next lines) the value is replaced by "2", and the replacing entry ends up
            // last in the order.
            collection.Add(new Metadata("A", "2", 0, typeof(string)));
            Assert.Equal("1", collection["A"].FieldValue);
            collection.Add(new Metadata("A", "2", 0, typeof(string)), true);
            Assert.Equal("2", collection["A"].FieldValue);
            Assert.Equal("A", collection.Last().FieldName);

            // With IsInitialized set, the merge keeps "2" for A because the incoming value is
            // empty. B is overwritten with "z". D is not added, because the target does not
            // contain it.
            collection.IsInitialized = true;
            collection.Merge(Collection("A=", "B=z", "D=4"), true);
            Assert.Equal("2", collection["A"].FieldValue);
            Assert.Equal("z", collection["B"].FieldValue);
            Assert.False(collection.Contains("D"));

            // The clone is independent: changing its A leaves the original at "2". The clone also
            // carries over IsInitialized.
            var clone = collection.Clone();
            clone.SetValue("A", "changed");
            Assert.Equal("2", collection["A"].FieldValue);
            Assert.True(clone.IsInitialized);

            // This Metadata is built without a type argument, and it can still be removed by name.
            var untyped = new MetadataCollection { new Metadata("K", "x", 5) };
            untyped.Remove("K");
            Assert.Empty(untyped);
        }

        [Fact]
        public void MetadataCollectionIntersectsAndClears()
        {
            // Only entries whose name and value match in every collection survive. A=1 is in both,
            // while B differs (2 against 3), so one entry remains.
            var intersection = MetadataCollection.GetIntersectingCollection(new List<MetadataCollection>
            {
                Collection("A=1", "B=2"), Collection("A=1", "B=3")
            });
            Assert.Single(intersection);
            Assert.Equal("1", intersection["A"].FieldValue);
            // An empty list of collections is rejected rather than yielding an empty result.
            Assert.Throws<ArgumentException>(() => MetadataCollection.GetIntersectingCollection(new List<MetadataCollection>()));

            // The test expects "{Doc_Date}" to be stripped from A while B keeps "{Plain}", so not
            // every braced text counts as a placeholder. C holds a single space for the next step.
            var collection = Collection("A={Doc_Date} x", "B={Plain}", "C= ", "D=keep me", "E=drop me");
            collection.RemovePlaceholders();
            Assert.Equal(" x", collection["A"].FieldValue);
            Assert.Equal("{Plain}", collection["B"].FieldValue);
            // C disappears although its value is a space, so whitespace-only values count as
            // empty. ClearEntriesContains then drops E, whose value contains "drop", and the
            // remaining order A, B, D is preserved.
            collection.ClearEmptyEntries();
            Assert.False(collection.Contains("C"));
            collection.ClearEntriesContains("drop");
            Assert.Equal(new[] { "A", "B", "D" }, collection.Select(m => m.FieldName));
        }

        [Fact]
        public void MetadataValidatesByTypeAndSplitsKeywords()
        {
            // For int the original text "0042" is kept, not its parsed form, while "4.2" fails. A
            // length of 0 leaves the value whole, and 2 cuts "abc" to "ab".
            Assert.Equal("0042", new Metadata("N", "0042", 0, typeof(int)).FieldValue);
            Assert.Throws<InvalidCastException>(() => new Metadata("N", "4.2", 0, typeof(int)));
            Assert.Throws<InvalidCastException>(() => new Metadata("D", "x", 0, typeof(decimal)));
            Assert.Equal("ab", new Metadata("S", "abc", 2, typeof(string)).FieldValue);
            Assert.Throws<InvalidCastException>(() => new Metadata("T", "no date", 0, typeof(DateTime)));
            // A bool field rejects even "true", with ArgumentException rather than
            // InvalidCastException, while a null value passes and stays null.
            Assert.Throws<ArgumentException>(() => new Metadata("B", "true", 0, typeof(bool)));
            Assert.Null(new Metadata("B", null, 0, typeof(bool)).FieldValue);

            // Keyword values split on ';', pieces are trimmed and empty pieces between ";;" are
            // dropped. The length argument 2 cuts each piece, so "alpha" becomes "al".
            var keywords = new Metadata("K", "alpha; beta;;gamma");
            Assert.Equal(new[] { "alpha", "beta", "gamma" }, keywords.GetFieldValueAsArray());
            Assert.Equal(new[] { "al", "be", "ga" }, keywords.GetFieldValueAsArray(2));
            // An empty separator is not stored as is; the property returns a single space instead.
            keywords.KeywordFieldSeparator = "";
            Assert.Equal(" ", keywords.KeywordFieldSeparator);
            // A value of only a space yields no keywords at all.
            Assert.Empty(new Metadata("K", " ").GetFieldValueAsArray());
        }

        [Fact]
        public void DocumentVersionParsesIncrementsAndCompares()
        {
            // Versions are "major.minor". Three parts or a non-numeric part throw FormatException,
            // and a blank string yields "0.0".
            var version = DocumentVersion.NewVersion("1.4");
            Assert.Equal("1.4", version.ToString());
            Assert.Throws<FormatException>(() => DocumentVersion.NewVersion("1.4.2"));
            Assert.Throws<FormatException>(() => DocumentVersion.NewVersion("1.x"));
            Assert.Equal("0.0", DocumentVersion.NewVersion(" ").ToString());

            // NextMajor returns a new version and leaves this one untouched: 1.4 becomes 2.0, or
            // 2.4 with true. That is why Increment(Minor) still starts from 1.4 and gives 1.5.
            // Increment(Major) then resets the minor part: 1.5 becomes 2.0.
            Assert.Equal("2.0", version.NextMajor().ToString());
            Assert.Equal("2.4", version.NextMajor(true).ToString());
            version.Increment(DocumentVersion.Incrementation.Minor);
            Assert.Equal("1.5", version.ToString());
            version.Increment(DocumentVersion.Incrementation.Major);
            Assert.Equal("2.0", version.ToString());

            // Comparison goes by major and then minor. The comment text is ignored for equality,
            // and comparing with null through != yields true.
            Assert.True(new DocumentVersion(1, 9) < new DocumentVersion(2, 0));
            Assert.True(new DocumentVersion(2, 1) > new DocumentVersion(2, 0));
            Assert.True(new DocumentVersion(2, 0) == new DocumentVersion(2, 0, "other comment"));
            Assert.True(new DocumentVersion(2, 0) != null);
        }

        [Fact]
        public void DocumentDataStringEqualityAndOrder()
        {
            // The data string is a run of "key|value|" pairs. It starts with DW_ID, an empty
            // DW_EX, DW_SZ 0 and DW_SU. It holds the default version 1.0 with an empty comment,
            // and the metadata fields come last.
            var document = new Document { DocumentId = 42, StoreUser = "anna", MetadataList = Collection("NAME=x") };
            var data = document.GetDataString();
            Assert.StartsWith("DW_ID|42|DW_EX||DW_SZ|0|DW_SU|anna|", data);
            Assert.Contains("DW_VN|1.0|DW_VC||", data);
            Assert.EndsWith("NAME|x|", data);

            // Equality here uses the document id alone: a different cabinet Guid still compares
            // equal. Sorting orders by ascending id, and CompareTo(null) returns -1.
            Assert.True(document.Equals(new Document { DocumentId = 42, FileCabinetGuid = Guid.NewGuid() }));
            var sorted = new List<Document> { new Document { DocumentId = 7 }, document, new Document { DocumentId = 3 } };
            sorted.Sort();
            Assert.Equal(new[] { 3, 7, 42 }, sorted.Select(d => d.DocumentId));
            Assert.Equal(-1, document.CompareTo(null));

            var cabinet = Guid.NewGuid();
            var dialog = Guid.NewGuid();
            // Two separately built keys with the same cabinet and dialog Guids match in a HashSet,
            // so the key has value equality and hashing.
            Assert.Contains(new FileCabinetDialogKey(cabinet, dialog), new HashSet<FileCabinetDialogKey> { new FileCabinetDialogKey(cabinet, dialog) });
        }

        [Fact]
        public void ProxyBaseOwnLogic()
        {
            // In these cases a single file type gives its extension lowercased ("TIF" to "tif").
            // TIFF mixed with PDF gives "pdf", TIFF mixed with DOCX gives "zip", and no files give
            // "".
            Assert.Equal("tif", DocuwareProxyBase.GetVirtualExtension(new[] { "a.TIF" }));
            Assert.Equal("pdf", DocuwareProxyBase.GetVirtualExtension(new[] { "a.tif", "b.pdf" }));
            Assert.Equal("zip", DocuwareProxyBase.GetVirtualExtension(new[] { "a.tif", "b.docx" }));
            Assert.Equal("", DocuwareProxyBase.GetVirtualExtension(new string[0]));

            var cabinet = Guid.NewGuid();
            // CallBase makes members without a setup run the base code. The list overload of
            // StoreDocument calls the set-up single-document overload for each document, so ids 1
            // and 2 come back as 10 and 20.
            var proxy = new Mock<DocuwareProxyBase> { CallBase = true };
            proxy.Setup(p => p.StoreDocument(cabinet, It.IsAny<Document>())).Returns<Guid, Document>((g, d) => d.DocumentId * 10);
            Assert.Equal(new List<int> { 10, 20 }, proxy.Object.StoreDocument(cabinet, new List<Document> { new Document { DocumentId = 1 }, new Document { DocumentId = 2 } }));
            // An empty cabinet Guid or a null list throws ArgumentNullException before any
            // document is stored.
            Assert.Throws<ArgumentNullException>(() => proxy.Object.StoreDocument(Guid.Empty, new List<Document>()));
            Assert.Throws<ArgumentNullException>(() => proxy.Object.StoreDocument(cabinet, (List<Document>)null));

            // AttachDocuments forwards to AttachDocument once for each document in the list.
            proxy.Object.AttachDocuments(cabinet, new List<Document> { new Document { DocumentId = 1 }, new Document { DocumentId = 2 } });
            proxy.Verify(p => p.AttachDocument(cabinet, It.IsAny<Document>()), Times.Exactly(2));
            Assert.Throws<ArgumentNullException>(() => proxy.Object.AttachDocuments(Guid.Empty, new List<Document>()));

            // HasRight is answered from the list GetRights returns for that cabinet and id; a
            // right missing from that list gives false.
            proxy.Setup(p => p.GetRights(cabinet, 5)).Returns(new List<Rights> { Rights.Search, Rights.Export });
            Assert.True(proxy.Object.HasRight(Rights.Export, cabinet, 5));
            Assert.False(proxy.Object.HasRight(Rights.DeleteDocuments, cabinet, 5));

            // The invariant culture makes '.' the decimal separator for the helpers below. The
            // finally block restores the thread's culture so later tests keep theirs.
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Both helpers are private, so they are reached through reflection. MoveDecimals
                // shifts the separator right and cuts the rest: 12.345 with 2 becomes 1234.5,
                // giving "1234"; -1.239 becomes -123.9, giving "-123"; 12.9 with 0 gives "12".
                // MoveDecimalSeparatorLeft turns 1234.9 with 2 into "12.34", dropping the
                // remaining digits.
                var moveDecimals = typeof(DocuwareProxyBase).GetMethod("MoveDecimals", BindingFlags.Instance | BindingFlags.NonPublic);
                var moveLeft = typeof(DocuwareProxyBase).GetMethod("MoveDecimalSeparatorLeft", BindingFlags.Instance | BindingFlags.NonPublic);
                Assert.Equal("1234", moveDecimals.Invoke(proxy.Object, new object[] { "12.345", 2 }));
                Assert.Equal("-123", moveDecimals.Invoke(proxy.Object, new object[] { "-1.239", 2 }));
                Assert.Equal("12", moveDecimals.Invoke(proxy.Object, new object[] { "12.9", 0 }));
                Assert.Equal("12.34", moveLeft.Invoke(proxy.Object, new object[] { 1234.9m, 2 }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// This mock runs without CallBase, so only the set-up members act. They return the given
        /// documents as page 0 of the basket, map each file name to "/tmp/" plus that name, and
        /// name the annotated export "/tmp/&lt;id&gt;-annotated.pdf". No file is actually written.
        /// </summary>
        private static Mock<DocuwareProxyBase> BasketProxy(Guid basket, params Document[] documents)
        {
            var proxy = new Mock<DocuwareProxyBase>();
            proxy.Setup(p => p.GetWebBasketDocuments(basket, 0)).Returns(documents.ToList());
            proxy.Setup(p => p.ExportWebBasketDocument(It.IsAny<Document>(), null))
                .Returns<Document, string>((d, dir) => d.Files.Select(f => (TelmevioFile)("/tmp/" + f)).ToList());
            proxy.Setup(p => p.ExportWebBasketDocumentWithAnnotations(basket, It.IsAny<int>(), It.IsAny<bool>()))
                .Returns<Guid, int, bool>((g, id, annotations) => "/tmp/" + id + (annotations ? "-annotated" : "") + ".pdf");
            return proxy;
        }

        [Fact]
        public void WebBasketRepositoryHandsOutEachFileAndDeletesAfterTheLast()
        {
            var basket = Guid.NewGuid();
            var first = new Document { DocumentId = 1, Files = new List<string> { "a.tif", "b.tif" }, MetadataList = Collection("NAME=x", "EMPTY= ") };
            var second = new Document { DocumentId = 2, Files = new List<string> { "c.docx" } };
            var proxy = BasketProxy(basket, first, second);
            // The repository hands out the files of all basket documents one after another, in
            // document order.
            IFileRepository repository = new WebBasketRepository(proxy.Object, basket);

            var enumerator = repository.GetEnumerator();
            Assert.True(enumerator.MoveNext());
            Assert.Equal("/tmp/a.tif", enumerator.Current.Path);
            // Index data is prefixed with "Index_", and the whitespace-only EMPTY field is left
            // out.
            Assert.Equal(new Dictionary<string, string> { { "Index_NAME", "x" } }, repository.GetIndexData());
            // DeleteCurrent removes the basket document only after its last file has been handed
            // out: nothing happens after a.tif, and one removal follows b.tif.
            repository.DeleteCurrent();
            proxy.Verify(p => p.RemoveWebBasketDocument(first), Times.Never());
            Assert.True(enumerator.MoveNext());
            Assert.Equal("/tmp/b.tif", enumerator.Current.Path);
            repository.DeleteCurrent();
            proxy.Verify(p => p.RemoveWebBasketDocument(first), Times.Once());
            Assert.True(enumerator.MoveNext());
            // The current item converts to its path string.
            Assert.Equal("/tmp/c.docx", (string)enumerator.Current);
            Assert.False(enumerator.MoveNext());
            // Exported paths end up in the shared protected set, which the test clears so other
            // tests start empty.
            Assert.Contains("/tmp/c.docx", FileSystem.ProtectedTemporaryFiles);
            FileSystem.ProtectedTemporaryFiles.Clear();
        }

        [Fact]
        public void WebBasketRepositoryExportsOnePdfAndRefusesAnEmptyBasket()
        {
            var basket = Guid.NewGuid();
            var proxy = BasketProxy(basket, new Document { DocumentId = 7, Files = new List<string> { "a.tif", "b.tif" } });
            // In annotated-PDF mode each document yields one PDF, not one file per section, so two
            // TIFF sections give a single path.
            var repository = new WebBasketRepository(proxy.Object, basket, DocumentExportFormat.AnnotatedPdf);
            Assert.Equal(new[] { "/tmp/7-annotated.pdf" }, repository.Select(f => f.Path));
            FileSystem.ProtectedTemporaryFiles.Clear();

            // An empty basket Guid fails only when enumeration starts, not in the constructor.
            Assert.Throws<InvalidOperationException>(() => new WebBasketRepository(proxy.Object, Guid.Empty).GetEnumerator());
        }
    }
}
