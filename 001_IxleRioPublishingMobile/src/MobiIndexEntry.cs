/*
 * Base node of the periodical index tree. Each entry keeps its parent and registers itself as the
 * parent's child on construction. It carries its text offset and length, CTOC string offsets and
 * CtocIndex, from which the IDXT record is built using the subclass's IndexRecordData.
 */
using System;
using System.Collections.Generic;
using IxleRio.Publishing.Mobile;

namespace IxleRio.Publishing.Mobile
{
	internal abstract class MobiIndexEntry
	{
		private List<MobiIndexEntry> _children;

		protected MobiIndexEntry(string title, MobiIndexEntry parent)
		{
			// The title is sanitized and trimmed once, here, before anything reads it.
			Title = SanitizeText(title);
			Parent = parent;
			if (parent != null)
			{
				parent.AddChild(this);
			}
		}

		private void AddChild(MobiIndexEntry child)
		{
			if (_children == null)
			{
				_children = new List<MobiIndexEntry>();
			}

			_children.Add(child);
		}

		public MobiIndexEntry GetChild(int index)
		{
			// Returns null only when no child was ever added. With children present, an
			// out-of-range index throws.
			return (_children != null) ? _children[index] : null;
		}

		public int ChildrenCount
		{
			get { return _children == null ? 0 : _children.Count; }
		}

		public abstract MobiIndexEntryType Type { get; }

		public string TypeString
		{
			get { return Type.ToString().ToLower(); }
		}

		public string Title { get; private set; }

		public long Offset { get; set; }

		public long Length { get; set; }

		public long TypeCtocOffset { get; set; }

		public long TitleCtocOffset { get; set; }

		public MobiIndexEntry Parent { get; private set; }

		public int CtocIndex { get; set; }

		protected abstract byte[] IndexRecordData { get; }

		public MobiIndexRecord IndexRecord
		{
			// The label is CtocIndex as four uppercase hex digits, so 26 gives "001A". A new
			// record is built on each access.
			get { return new MobiIndexRecord(CtocIndex.ToString("X4"), IndexRecordData); }
		}

		protected string SanitizeText(string text)
		{
			return TextUtility.SanitizeText(text).Trim();
		}
	}
}
