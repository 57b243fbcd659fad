using System;

namespace Telmevio.Docuware
{
    public enum SearchMode
    {
        And,
        Or,
        /// <summary>
        /// At least one condition must hold, as with Or.
        /// </summary>
        Any
    }

    public enum SectionPosition
    {
        FirstSection,
        LastPage,
        AtIndex
    }

    public enum DialogType
    {
        Unknown = 0,
        Search = 1,
        Store = 2,
        /// <summary>
        /// Composite values are ORed from the single bits: Search 1 and Store 2 give 3.
        /// </summary>
        SearchAndStore = Search | Store,
        Info = 4,
        /// <summary>
        /// Refers to members declared below; the value is 8 | 16 = 24.
        /// </summary>
        Results = ResultList | ResultTree,
        ResultList = 8,
        ResultTree = 16,
        TaskList = 32,
        /// <summary>
        /// Combines every single bit: 1 | 2 | 4 | 8 | 16 | 32 = 63.
        /// </summary>
        All = Search | Store | Info | ResultList | ResultTree | TaskList,
    }

	/// <summary>
	/// No explicit values are set, so each member's number is its position, starting at Store = 0;
	/// inserting a member renumbers all those after it.
	/// </summary>
	public enum Rights
	{
		Store,
		Append,
		Search,
		Edit,
		DisplayDocument,
		EditDocuments,
		DeleteDocuments,
		Export,
		AppendToReadOnly,
		ChangeToReadOnly,
		AddEntries,
		Checkout

	}

	[Flags]
	public enum DocumentFlags
	{
		/// <summary>
		/// Document has no flags.
		/// </summary>
		FlagBitZero = 0,
		/// <summary>
		/// The document has been cold-archived and removed from the hard disk.
		/// </summary>
		COLD = 1 << 0,
		/// <summary>
		/// Flag bit 1.
		/// </summary>
		FlagBit1 = 1 << 1,
		/// <summary>
		/// Flag bit 2.
		/// </summary>
		FlagBit2 = 1 << 2,
		/// <summary>
		/// The document contains one or more appendices.
		/// </summary>
		Append = 1 << 3,
		/// <summary>
		/// Flag bit 4.
		/// </summary>
		FlagBit4 = 1 << 4,
		/// <summary>
		/// Protect-flag (Document supports 'Protect'-operation).
		/// </summary>
		Protect = 1 << 5,
		/// <summary>
		/// The document was entered in a document tray as a result of a voice-activated dictation instead of using a scanner.
		/// </summary>
		Voice = 1 << 6,
		/// <summary>
		/// Flag bit 7.
		/// </summary>
		FlagBit7 = 1 << 7,
		/// <summary>
		/// Flag bit 8.
		/// </summary>
		FlagBit8 = 1 << 8,
		/// <summary>
		/// Flag bit 9.
		/// </summary>
		FlagBit9 = 1 << 9,
		/// <summary>
		/// Marks a document as being copied from another file cabinet.
		/// </summary>
		Copyright = 1 << 10,
		/// <summary>
		/// The document only contains metadata ('DB-Entry Only Documents').
		/// </summary>
		DBEntryOnlyNoDoc = 1 << 11,
		/// <summary>
		/// Flag bit 12.
		/// </summary>
		FlagBit12 = 1 << 12,
		/// <summary>
		/// The document is checked out.
		/// </summary>
		CheckedOut = 1 << 13,
		/// <summary>
		/// Document was deleted (only recycle bin).
		/// </summary>
		Deleted = 1 << 14,
		/// <summary>
		/// <b>DocuWare 5 Display/Preview only index<br />
		/// Flag is set for documents that has been appended to another DocuWare 5 document by a DocuWare 5 Display.<br />
		/// Document Server retains the original document and creates a new one with this flag set. The original document
		/// contains some meta data that which link it to the new document.</b>
		/// </summary>
		Append_DW5_FC = 1 << 15
	}

	/// <summary>
	/// Flags, so All equals 3 and checks should test bits rather than compare for equality.
	/// </summary>
	[Flags]
	public enum UpdateMode
	{
		None = 0,
        Documents = 1,
		Metadata = 2,
		All = Documents | Metadata,
		/// <summary>
		/// Only the fields in the document's metadata list are written.
		/// </summary>
		Changed = 4
	}

	public enum DocumentExportFormat
	{
		/// <summary>
		/// Exports the file in its original format.
		/// </summary>
		Original,
		/// <summary>
		/// Exports the file in PDF format through the PDF Converter.
		/// </summary>
		Pdf,
		/// <summary>
		/// Export the file in PDF format with embedded annotations.
		/// </summary>
		AnnotatedPdf
	}
}
