using System.IO;

namespace IxleRio.Publishing.Mobile {
    /// <summary>
    /// Index entry for one section of a periodical, whose record points to its parent and to its
    /// first and last children by their CTOC indexes.
    /// </summary>
    internal class MobiSection : MobiIndexEntry {
        
        public MobiSection(string title, MobiPeriodical periodical)
            : base(title, periodical) {
        }
        
        public override MobiIndexEntryType Type {
            get {
                return MobiIndexEntryType.Section;
            }
        }
        
        /// <summary>
        /// Record bytes are two fixed bytes followed by forward variable-width integers in this
        /// order: offset, length, title CTOC offset, the constant 1, type CTOC offset, parent
        /// index, first child index, last child index.
        /// </summary>
        protected override byte[] IndexRecordData {
            get {
                using (MemoryStream memoryStream = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(memoryStream)) {
                        writer.Write((byte)255);
                        writer.Write((byte)0);
                        writer.Write(BinaryUtility.ConvertToVWI(this.Offset, BinaryUtility.VWIDirection.Forward));
                        writer.Write(BinaryUtility.ConvertToVWI(this.Length, BinaryUtility.VWIDirection.Forward));
                        writer.Write(BinaryUtility.ConvertToVWI(this.TitleCtocOffset, BinaryUtility.VWIDirection.Forward));
                        writer.Write(BinaryUtility.ConvertToVWI(1, BinaryUtility.VWIDirection.Forward));
                        writer.Write(BinaryUtility.ConvertToVWI(this.TypeCtocOffset, BinaryUtility.VWIDirection.Forward));
                        writer.Write(BinaryUtility.ConvertToVWI(this.Parent.CtocIndex, BinaryUtility.VWIDirection.Forward));
                        // A null first child is written as 0, so the record keeps the same number
                        // of fields.
                        MobiIndexEntry firstChild = this.GetChild(0);
                        writer.Write(BinaryUtility.ConvertToVWI(firstChild != null ? firstChild.CtocIndex : 0, BinaryUtility.VWIDirection.Forward));
                        // With no children this asks for index -1, and a null result is written as
                        // 0 like the first child.
                        MobiIndexEntry lastChild = this.GetChild(this.ChildrenCount - 1);
                        writer.Write(BinaryUtility.ConvertToVWI(lastChild != null ? lastChild.CtocIndex : 0, BinaryUtility.VWIDirection.Forward));
                    }
                    // Runs after the writer is disposed, which flushes it; MemoryStream.ToArray
                    // still returns the contents of a closed stream.
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
