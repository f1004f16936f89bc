/*
 * Builds a MOBI periodical index from a MobiContext. The result is a flat entry list (the
 * periodical, then every section, then every article), the CTOC string records, the IDXT records
 * and per-text-record navigation data. The order of steps matters. Entries and offsets must exist
 * before CTOC strings are written, because the CTOC offsets are stored back on the entries. IDXT
 * records are taken after that. Text record data relies on the CtocIndex and SectionCount values
 * set while creating entries. All state is built in the constructor, and the public members only
 * read it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using IxleRio.Publishing.Mobile;

namespace IxleRio.Publishing.Mobile
{
	internal class MobiIndex
	{
		/// <summary>
		/// Size of each CTOC record. A string is never split across records. AddCTOCEntry encodes
		/// its returned offset as the record number times 0x10000 plus the position inside the
		/// record.
		/// </summary>
		private const int CTOC_RECORD_LENGTH = 0xFBF8;

		private List<MobiIndexEntry> _entries;
		private List<MobiIndexRecord> _idxtRecords;
		private List<byte[]> _ctocRecords;
		private int _ctocRecordOffset;

		private ILog Log { get; set; }

		#region Constructors

		public MobiIndex(MobiContext mobiContext)
		{
			Log = LogManager.GetLogger(typeof(MobiContext));

			CreateEntries(mobiContext);
			CreateCTOCRecords();
			CreateIDXTRecords();

			if (Log.IsDebugEnabled)
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("Indexing " + mobiContext.MobileLayoutInfo.Title + "...");
				foreach (MobiIndexEntry indexEntry in _entries)
				{
					sb.AppendLine(indexEntry.CtocIndex + " : " + indexEntry.Type);
					sb.AppendLine("\ttitle: " + indexEntry.Title);
					sb.AppendLine("\toffset: " + indexEntry.Offset.ToString("x8"));
					sb.AppendLine("\tlength: " + indexEntry.Length.ToString("x8"));
				}
				Log.Debug(sb.ToString());
			}

			// Sized from ExpectedTextRecordCount. An entry whose offsets fall at or beyond that
			// count makes GetTextRecordIndexData throw.
			CreateTextRecordIndex(mobiContext.ExpectedTextRecordCount);
		}

		#endregion

		#region MobiIndex Creation

		private void CreateEntries(MobiContext mobiContext)
		{
			// CtocIndex follows insertion order: the periodical is 0, sections are 1 to
			// SectionCount, and articles come after. Articles are collected and added only after
			// all sections, which keeps that layout.
			_entries = new List<MobiIndexEntry>();
			SectionCount = 0;

			var cultureInfo = mobiContext.MobileLayoutInfo.CultureInfo;
			var mobiPeriodical = new MobiPeriodical(mobiContext.MobileLayoutInfo.Title);
			mobiPeriodical.Offset = mobiContext.GetAnchorOffset("doc-start");
			mobiPeriodical.Length = mobiContext.Text.LongLength - mobiPeriodical.Offset;
			AddEntry(mobiPeriodical);

			var articles = new List<MobiArticle>();

			// The cover page becomes the first section, CtocIndex 1, holding one article from
			// cover-start to cover-end.
			var mobiSection = new MobiSection(TextUtility.ToFirstCapitals(ResourceManager.GetString("CoverPage", cultureInfo), cultureInfo), mobiPeriodical);
			AddEntry(mobiSection);
			SectionCount += 1;
			articles.Add(CreateArticleEntry(mobiSection, ResourceManager.GetString("CoverPage", cultureInfo),
				null, null,
				mobiContext.GetAnchorOffset("cover-start"), mobiContext.GetAnchorOffset("cover-end")));

			foreach (var sectionInfo in mobiContext.MobileLayoutInfo.Sections)
			{
				mobiSection = new MobiSection(TextUtility.ToFirstCapitals(sectionInfo.SectionName, cultureInfo), mobiPeriodical);
				AddEntry(mobiSection);
				SectionCount += 1;
				foreach (var pageInfo in sectionInfo.Pages)
				{
					// Joins article titles with " • ", then removes the leading three characters.
					// For example, titles A and B become "A • B".
					var sbArticles = new StringBuilder();
					foreach (var articleListing in pageInfo.Articles)
					{
						sbArticles.Append(" • ").Append(articleListing.Title);
					}
					if (sbArticles.Length > 0)
					{
						sbArticles.Remove(0, 3);
					}

					// Each page gets a summary article. It runs from the page's start anchor to
					// its first article's start anchor, or to the page's end anchor when the page
					// has no articles.
					articles.Add(CreateArticleEntry(mobiSection,
						string.Format(ResourceManager.GetString("PageSummary", cultureInfo), pageInfo.PageName),
						null, TextUtility.CropText(sbArticles.ToString(), 15),
						mobiContext.GetAnchorOffset(MobiContext.CreateStartAnchor(pageInfo)), pageInfo.Articles.Count > 0 ? mobiContext.GetAnchorOffset(MobiContext.CreateStartAnchor(pageInfo.GetArticle(0))) : mobiContext.GetAnchorOffset(MobiContext.CreateEndAnchor(pageInfo))));
					foreach (var articleListing in pageInfo.Articles)
					{
						articles.Add(CreateArticleEntry(mobiSection, articleListing.Title, articleListing.Byline,
							TextUtility.CropText(articleListing.Text, 15),
							mobiContext.GetAnchorOffset(MobiContext.CreateStartAnchor(articleListing)),
							mobiContext.GetAnchorOffset(MobiContext.CreateEndAnchor(articleListing))));
					}
				}
			}

			foreach (var article in articles)
			{
				AddEntry(article);
			}
		}

		/// <summary>
		/// Besides building the article, this stretches its containers. The periodical's length is
		/// set to reach this article's end. The section's length is set from its offset to this
		/// end. So the last article created within a section leaves the section ending at that
		/// article's end.
		/// </summary>
		private MobiArticle CreateArticleEntry(MobiSection mobiSection, string title, string author, string description, long startOffset, long endOffset)
		{
			var mobiArticle = new MobiArticle(title, mobiSection, author, description);
			mobiArticle.Offset = startOffset;
			mobiArticle.Length = endOffset - startOffset;

			var mobiPeriodical = (MobiPeriodical)mobiSection.Parent;
			mobiPeriodical.Length = endOffset - mobiPeriodical.Offset;
			// The section with CtocIndex 1, the cover, starts at the periodical's offset
			// (doc-start) rather than at cover-start. Any other section takes its offset from the
			// article created while it has exactly one child.
			if (mobiSection.CtocIndex == 1)
			{
				mobiSection.Offset = mobiPeriodical.Offset;
			}
			else if (mobiSection.ChildrenCount == 1)
			{
				mobiSection.Offset = mobiArticle.Offset;
			}
			mobiSection.Length = endOffset - mobiSection.Offset;

			return mobiArticle;
		}

		private void AddEntry(MobiIndexEntry entry)
		{
			// CtocIndex is the entry's position in _entries, assigned before the entry is added.
			entry.CtocIndex = _entries.Count;

			_entries.Add(entry);
		}

		#endregion

		#region Text Record Index

		List<MobiIndexTextRecordData> _textRecordIndexData;

		public int SectionCount { get; private set; }

		private void CreateTextRecordIndex(int textRecordCount)
		{
			_textRecordIndexData = new List<MobiIndexTextRecordData>(textRecordCount);

			for (int i = 0; i < textRecordCount; i++)
			{
				_textRecordIndexData.Add(new MobiIndexTextRecordData());
			}

			int sectionNumber, sectionOpeningNode;
			foreach (var entry in _entries)
			{
				if (entry.Type != MobiIndexEntryType.Periodical)
				{
					// The text record holding the entry's start is Offset divided by
					// TEXT_RECORD_SIZE, truncated.
					int textNumber = (int)entry.Offset / MobiContext.TEXT_RECORD_SIZE;
					MobiIndexTextRecordData textRecord = GetTextRecordIndexData(textNumber);

					if (entry.Type == MobiIndexEntryType.Section)
					{
						// Section numbers are zero-based (CtocIndex - 1). Node numbers count
						// articles from the first one (CtocIndex - SectionCount - 1). For example,
						// with 3 sections the first article has CtocIndex 4 and node 0.
						sectionNumber = entry.CtocIndex - 1;
						sectionOpeningNode = entry.GetChild(0).CtocIndex - SectionCount - 1;

						// A section starting in text record 0 sets no next-section fields.
						if (textNumber > 0)
						{
							textRecord.NextSectionNumber = sectionNumber;
							textRecord.NextSectionOpeningNode = sectionOpeningNode;
						}
					}
					else
					{
						sectionNumber = entry.Parent.CtocIndex - 1;
						sectionOpeningNode = entry.CtocIndex - SectionCount - 1;

						// A negative OpeningNode is treated as unset, so the first article
						// starting in this record becomes its opening node.
						if (textRecord.OpeningNode < 0)
						{
							textRecord.OpeningNode = sectionOpeningNode;
							textRecord.OpeningNodeParent = sectionNumber;
						}

						// Articles of a section that starts in this record count as next-section
						// nodes; all others count as current-section nodes.
						if (textRecord.NextSectionNumber == sectionNumber)
						{
							if (textRecord.NextSectionNodeCount >= 0)
								textRecord.NextSectionNodeCount++;
							else
								textRecord.NextSectionNodeCount = 1;
						}
						else if (textRecord.CurrentSectionNodeCount >= 0)
						{
							textRecord.CurrentSectionNodeCount++;
						}
						else
						{
							textRecord.CurrentSectionNodeCount = 1;
						}

						// The last byte is Offset + Length - 1. An article starting in record 2
						// and ending in record 4 marks records 3 and 4 as continuing it.
						int textNumberEnd = (int)((entry.Offset + entry.Length - 1) / MobiContext.TEXT_RECORD_SIZE);
						if (textNumberEnd > textNumber)
						{
							for (int x = textNumber + 1; x <= textNumberEnd; x++)
							{
								textRecord = GetTextRecordIndexData(x);
								textRecord.ContinuingNode = sectionOpeningNode;
								textRecord.ContinuingNodeParent = sectionNumber;
								// Overwrites earlier values, so a later entry spanning the same
								// record replaces the continuing node.
								textRecord.CurrentSectionNodeCount = 1;
							}
						}
					}
				}
			}
		}

		public MobiIndexTextRecordData GetTextRecordIndexData(int textRecordNumber)
		{
			// Only the upper bound is checked here. A negative number reaches the list indexer.
			if (textRecordNumber >= _textRecordIndexData.Count)
			{
				throw new ArgumentOutOfRangeException(string.Format("Requested text record index is {0}, text record count is {1}", textRecordNumber, _textRecordIndexData.Count));
			}
			return _textRecordIndexData[textRecordNumber];
		}

		#endregion

		#region CTOC Records Creation

		private void CreateIDXTRecords()
		{
			// Each entry's IndexRecord is read after CreateCTOCRecords has assigned its CTOC
			// offsets.
			_idxtRecords = new List<MobiIndexRecord>(_entries.Count);
			foreach (var entry in _entries)
			{
				_idxtRecords.Add(entry.IndexRecord);
			}
		}

		private void CreateCTOCRecords()
		{
			_ctocRecords = new List<byte[]>();
			CreateNewCTOCRecord();
			// Each type string is written once and its offset is shared by every entry of that
			// type.
			var compactStrings = new Dictionary<MobiIndexEntryType, int>();

			foreach (var entry in _entries)
			{
				entry.TitleCtocOffset = AddCTOCEntry(entry.Title);

				if (!compactStrings.ContainsKey(entry.Type))
				{
					compactStrings[entry.Type] = AddCTOCEntry(entry.TypeString);
				}
				entry.TypeCtocOffset = compactStrings[entry.Type];
				if (entry is MobiArticle)
				{
					var article = (MobiArticle)entry;
					if (article.HasAuthor)
					{
						article.AuthorCtocOffset = AddCTOCEntry(article.Author);
					}
					if (article.HasDescription)
					{
						article.DescriptionCtocOffset = AddCTOCEntry(article.Description);
					}
				}
			}

			// make the last CTOC record the size needed
			var newSize = _ctocRecordOffset + (4 - _ctocRecordOffset % 4) % 4;
			// newSize rounds the used length up to a multiple of 4, so 13 becomes 16 and 16 stays
			// 16. Only the last record is trimmed; earlier records keep the full
			// CTOC_RECORD_LENGTH.
			var newRecord = new byte[newSize];
			var lastRecord = _ctocRecords[_ctocRecords.Count - 1];
			Array.Copy(lastRecord, newRecord, newSize);
			_ctocRecords[_ctocRecords.Count - 1] = newRecord;
		}

		private int AddCTOCEntry(string text)
		{
			var textBytes = Encoding.UTF8.GetBytes(text);
			// Each string is stored as a forward variable-width length followed by its UTF-8
			// bytes.
			var entryLengthBytes = BinaryUtility.ConvertToVWI(textBytes.Length, BinaryUtility.VWIDirection.Forward);

			var ctocTextRecord = _ctocRecords[_ctocRecords.Count - 1];
			// When the length prefix and text don't fit in the space left, a new zeroed record is
			// started and its offset is reset to 0.
			if (CTOC_RECORD_LENGTH - _ctocRecordOffset < (entryLengthBytes.Length + textBytes.Length))
			{
				ctocTextRecord = CreateNewCTOCRecord();
			}

			// For example, position 10 in the second record gives 0x1000A.
			int offset = (_ctocRecords.Count - 1) * 0x10000 + _ctocRecordOffset;

			entryLengthBytes.CopyTo(ctocTextRecord, _ctocRecordOffset);
			_ctocRecordOffset += entryLengthBytes.Length;
			textBytes.CopyTo(ctocTextRecord, _ctocRecordOffset);
			_ctocRecordOffset += textBytes.Length;

			return offset;
		}

		private byte[] CreateNewCTOCRecord()
		{
			var ctocRecord = new byte[CTOC_RECORD_LENGTH];
			Array.Clear(ctocRecord, 0, ctocRecord.Length);
			_ctocRecords.Add(ctocRecord);
			_ctocRecordOffset = 0;
			return ctocRecord;
		}

		#endregion

		#region Accessors

		public ICollection<byte[]> CTOCRecords
		{
			get { return _ctocRecords.AsReadOnly(); }
		}

		public MobiIndexRecord[] IDXTRecords
		{
			get { return _idxtRecords.ToArray(); }
		}

		#endregion
	}
}
