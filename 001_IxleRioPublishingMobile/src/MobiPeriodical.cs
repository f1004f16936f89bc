/*
 * Builds the binary index record for the top-level periodical entry, which has no parent, hence
 * the null passed to the base. IndexRecordData writes two constant bytes, then the entry's offset,
 * length, title and type CTOC offsets, and the CtocIndex of its first and last child, all through
 * ConvertToVWI, into one byte array.
 */
using System.IO;

namespace IxleRio.Publishing.Mobile
{
	internal class MobiPeriodical : MobiIndexEntry
	{
		public MobiPeriodical(string title) : base(title, null)
		{
		}

		public override MobiIndexEntryType Type
		{
			get
			{
				return MobiIndexEntryType.Periodical;
			}
		}

		protected override byte[] IndexRecordData
		{
			get
			{
				using (MemoryStream ms = new MemoryStream())
				using (BinaryWriter indxRecordWriter = new BinaryWriter(ms))
				{
					// These two constant bytes always lead the record, before any converted value.
					indxRecordWriter.Write((byte)0xdf);
                    indxRecordWriter.Write((byte)0x01);
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(Offset, BinaryUtility.VWIDirection.Forward));
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(Length, BinaryUtility.VWIDirection.Forward));
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(TitleCtocOffset, BinaryUtility.VWIDirection.Forward));
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(0, BinaryUtility.VWIDirection.Forward));
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(TypeCtocOffset, BinaryUtility.VWIDirection.Forward));
                    // The first child is at index 0 and the last at ChildrenCount - 1, so with
                    // five sections this reads children 0 and 4.
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(GetChild(0).CtocIndex, BinaryUtility.VWIDirection.Forward));
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(GetChild(ChildrenCount - 1).CtocIndex, BinaryUtility.VWIDirection.Forward));
                    indxRecordWriter.Write(BinaryUtility.ConvertToVWI(0, BinaryUtility.VWIDirection.Forward));
					return ms.ToArray();
				}
			}
		}
	}
}
