using System.IO;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Index entry for one article of a periodical section, at depth 2, with its description and
    /// author where it has them.
    /// </summary>
    internal class MobiArticle : MobiIndexEntry
    {
        public MobiArticle(string title, MobiSection section, string author, string description)
            : base(title, section)
        {
            Author = SanitizeText(author);
            Description = SanitizeText(description);
        }

        public override MobiIndexEntryType Type
        {
            get { return MobiIndexEntryType.Article; }
        }

        public string Author { get; private set; }

        public string Description { get; private set; }

        public bool HasAuthor
        {
            get { return Author.Length > 0; }
        }

        public bool HasDescription
        {
            get { return Description.Length > 0; }
        }

        public long AuthorCtocOffset { get; set; }

        public long DescriptionCtocOffset { get; set; }

        /// <summary>
        /// Control bytes 3F and the flags of tags 70 (description) and 71 (author), then offset, length,
        /// title CTOC offset, depth 2, type CTOC offset, parent index, and the description and author
        /// CTOC offsets where they are present.
        /// </summary>
        protected override byte[] IndexRecordData
        {
            get
            {
                using (MemoryStream ms = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    writer.Write((byte)0x3f);
                    writer.Write((byte)((HasDescription ? 0x02 : 0) | (HasAuthor ? 0x04 : 0)));
                    writer.Write(BinaryUtility.ConvertToVWI(Offset, BinaryUtility.VWIDirection.Forward));
                    writer.Write(BinaryUtility.ConvertToVWI(Length, BinaryUtility.VWIDirection.Forward));
                    writer.Write(BinaryUtility.ConvertToVWI(TitleCtocOffset, BinaryUtility.VWIDirection.Forward));
                    writer.Write(BinaryUtility.ConvertToVWI(2, BinaryUtility.VWIDirection.Forward));
                    writer.Write(BinaryUtility.ConvertToVWI(TypeCtocOffset, BinaryUtility.VWIDirection.Forward));
                    writer.Write(BinaryUtility.ConvertToVWI(Parent.CtocIndex, BinaryUtility.VWIDirection.Forward));
                    if (HasDescription)
                        writer.Write(BinaryUtility.ConvertToVWI(DescriptionCtocOffset, BinaryUtility.VWIDirection.Forward));
                    if (HasAuthor)
                        writer.Write(BinaryUtility.ConvertToVWI(AuthorCtocOffset, BinaryUtility.VWIDirection.Forward));
                    writer.Flush();
                    return ms.ToArray();
                }
            }
        }
    }
}
