/*
 * Reads published MOBI output back as raw bytes and checks the layout a reader depends on. It
 * builds the PalmDB record list from the file header, parses the record 0 MOBI header fields, and
 * strips each text record's trailing entries before decompressing it. It also rebuilds the sample
 * from edited issue.xml copies through PressReaderAdapter and MobiContext, to check boundary cases
 * in the CTOC, text and index records. All multi-byte header integers are read big-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxleRio.Publishing.Mobile;
using Xunit;

namespace IxleRio.Tests
{
    public class MobiPublishingTests
    {
        private static uint ReadUInt32(byte[] data, int offset)
        {
            // Assembles four bytes most-significant first. For example, 00 00 01 01 gives 0x101.
            return (uint)(data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3]);
        }

        private static List<byte[]> ReadRecords(byte[] pdb)
        {
            // The record count is the big-endian 16-bit value at bytes 76–77. Each 8-byte entry
            // from byte 78 on begins with its record's start offset.
            int count = pdb[76] << 8 | pdb[77];
            List<byte[]> records = new List<byte[]>();
            for (int i = 0; i < count; i++)
            {
                int start = (int)ReadUInt32(pdb, 78 + i * 8);
                // A record runs up to the next record's start. The last one runs to the end of the
                // file.
                int end = i + 1 < count ? (int)ReadUInt32(pdb, 78 + (i + 1) * 8) : pdb.Length;
                byte[] record = new byte[end - start];
                Array.Copy(pdb, start, record, 0, record.Length);
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// Removes the trailing entries as a reader does: the TBS entry, whose size ends the record as a
        /// backward variable-width integer, then the multibyte overlap entry, whose last byte counts its bytes.
        /// </summary>
        private static int TextLength(byte[] record)
        {
            // For example, a record ending in 0x02 0x81: the backward read takes 0x81, whose high
            // bit ends the integer, so size = 1. The byte before it, 0x02, gives (2 & 3) + 1 = 3
            // bytes to remove.
            int size = 0, shift = 0, end = record.Length;
            byte b;
            do
            {
                b = record[--end];
                size |= (b & 0x7f) << shift;
                shift += 7;
            }
            while ((b & 0x80) == 0);
            int length = record.Length - size;
            return length - ((record[length - 1] & 0x3) + 1);
        }

        [Fact]
        public void PublishesTheSampleAsAPeriodical()
        {
            List<byte[]> records = ReadRecords(Sample.Publish(new MobiPublisher(Sample.LoadSettings()), "kindle"));
            byte[] header = records[0];

            // Record 0 holds the PalmDOC header at offset 0, then the MOBI header from offset 16.
            // Fields 24, 28, 84 and 88 are offsets into that one record.
            Assert.Equal(2, header[0] << 8 | header[1]);                        // PalmDOC compression
            Assert.Equal("MOBI", Encoding.ASCII.GetString(header, 16, 4));
            Assert.Equal(0x101u, ReadUInt32(header, 24));                       // News
            Assert.Equal(65001u, ReadUInt32(header, 28));
            // The full name is located by a pointer at header offset 84 and a length at 88, both
            // relative to record 0.
            Assert.Equal("The Sample Courier (18 Dec 2026)", Encoding.UTF8.GetString(header, (int)ReadUInt32(header, 84), (int)ReadUInt32(header, 88)));
            Assert.Equal("EXTH", Encoding.ASCII.GetString(header, 248, 4));

            // The text record count sits at header bytes 8–9. Text records follow directly from
            // record 1.
            int textRecordCount = header[8] << 8 | header[9];
            LZ77Compressor compressor = new LZ77Compressor();
            MemoryStream text = new MemoryStream();
            for (int i = 1; i <= textRecordCount; i++)
            {
                byte[] compressed = new byte[TextLength(records[i])];
                Array.Copy(records[i], compressed, compressed.Length);
                byte[] part = compressor.Decompress(compressed);
                // Every text record except the last must decompress to exactly 4096 bytes.
                Assert.True(i == textRecordCount || part.Length == 4096);
                text.Write(part, 0, part.Length);
            }
            // Header offset 4 holds the total uncompressed text length, which must equal the sum
            // of all decompressed parts.
            Assert.Equal(ReadUInt32(header, 4), (uint)text.Length);
            string markup = Encoding.UTF8.GetString(text.ToArray());
            Assert.Contains("The club now goes forward to the national finals in March.", markup);
            Assert.Contains("exclusively for your personal use", markup);
            Assert.EndsWith("</body></html>", markup);

            // first image: the masthead; the index: one INDX record of 15 entries (periodical, 3 sections, 11 articles)
            Assert.Equal(0xff, records[(int)ReadUInt32(header, 108)][0]);
            // Header offset 244 gives the index record number. The record after it holds the
            // entries.
            byte[] index = records[(int)ReadUInt32(header, 244)];
            Assert.Equal("INDX", Encoding.ASCII.GetString(index, 0, 4));
            Assert.Equal(15u, ReadUInt32(index, 36));
            byte[] entries = records[(int)ReadUInt32(header, 244) + 1];
            Assert.Equal(15u, ReadUInt32(entries, 24));
            // The first entry's label, "0000", is checked at byte 193 of the entries record,
            // together with the two bytes after it.
            Assert.Equal("0000", Encoding.ASCII.GetString(entries, 193, 4));
            Assert.Equal(new byte[] { 0xdf, 0x01 }, new[] { entries[197], entries[198] });
        }

        /// <summary>
        /// Builds the MOBI records of the sample export with its issue.xml edited.
        /// </summary>
        private static MobiContext CreateContext(Func<string, string> edit)
        {
            // Every call reuses one temp folder and overwrites issue.xml there, so each context
            // sees only its own edit.
            string folder = Path.Combine(Path.GetTempPath(), "mobi-edited");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "issue.xml"), edit(File.ReadAllText(Path.Combine(Sample.Export, "issue.xml"))));
            Publisher publisher = new MobiPublisher(Sample.LoadSettings());
            IDeviceProfileSettings profile = publisher.Settings.DeviceProfiles.Get("kindle");
            MobileLayoutInfo layout;
            ClientInfo client;
            // Load fills layout and client from the edited folder. MobiContext then builds its
            // records from these with the kindle profile.
            new PressReaderAdapter(publisher, profile).Load(folder, out layout, out client);
            return new MobiContext(layout, client, profile);
        }

        [Fact]
        public void IndexRecordsKeepTheirBoundaries()
        {
            // one more byte of titles: the last CTOC record is still padded to four bytes
            MobiContext context = CreateContext(xml => xml.Replace("Winter sale at Marlow's", "Winter sale at Marlow's!"));
            // The record four from the end must still be a multiple of four bytes after the title
            // text grows by one byte.
            Assert.Equal(0, context.Records[context.Records.Count - 4].Length % 4);

            // an article that ends where a text record ends does not continue into the next record
            const string last = "The club now goes forward to the national finals in March.";
            context = CreateContext(xml => xml);
            MobileArticleInfo article = context.MobileLayoutInfo.Pages.SelectMany(p => p.Articles).Single(a => a.Text.EndsWith(last));
            // Pads the article so its end lands on a record boundary. For example, an end offset
            // of 10000 gives 10000 % 4096 = 1808, so padding = 2288 and the new end is 12288 = 3 ×
            // 4096. The added characters are ASCII, one byte each in UTF-8.
            int padding = 4096 - (int)(context.GetAnchorOffset(MobiContext.CreateEndAnchor(article)) % 4096);
            context = CreateContext(xml => xml.Replace(last, last + new string('x', padding)));
            article = context.MobileLayoutInfo.Pages.SelectMany(p => p.Articles).Single(a => a.Text.Contains(last));
            long end = context.GetAnchorOffset(MobiContext.CreateEndAnchor(article));
            Assert.Equal(0, end % 4096);
            // The record numbered end / 4096 starts exactly where the article ends, so no node may
            // be reported as continuing into it.
            Assert.Equal(-1, new MobiIndex(context).GetTextRecordIndexData((int)(end / 4096)).ContinuingNode);
        }

        [Fact]
        public void TrailingEntriesCarryTheCharacterCutAtTheRecordEnd()
        {
            // The 4095 ASCII bytes put the euro sign's E2 as the 4096th byte. Cutting at 4096
            // leaves 82 AC for the next record.
            byte[] text = Encoding.UTF8.GetBytes(new string('a', 4095) + "\u20ac" + "b");   // the euro sign is E2 82 AC
            // Describes a record that a node spans: it continues node 0 under parent 0, with one
            // node in its section.
            MobiIndexTextRecordData spanned = new MobiIndexTextRecordData { ContinuingNode = 0, ContinuingNodeParent = 0, CurrentSectionNodeCount = 1 };

            byte[] entries = MobiContext.CreateTrailingEntries(text, 0, 4096, spanned, 1);
            // The multibyte entry carries the two cut bytes, then a count byte. Its (0x02 & 3) + 1
            // = 3 covers both bytes and itself.
            Assert.Equal(new byte[] { 0x82, 0xac, 0x02 }, new[] { entries[0], entries[1], entries[2] });
            // periodical with flag 2, section 1, first article 2 - 1 spanning the record (flag 1, value 0), size
            Assert.Equal(new byte[] { 0x82, 0x80, 0x90, 0x91, 0x80, 0x86 }, new[] { entries[3], entries[4], entries[5], entries[6], entries[7], entries[8] });

            // The last record has no cut character, so its multibyte entry is just 0x00, meaning
            // one byte. The TBS entry is 0x81: high bit set, size 1, the size byte alone.
            Assert.Equal(new byte[] { 0x00, 0x81 }, MobiContext.CreateTrailingEntries(text, 4096, text.Length, new MobiIndexTextRecordData(), 1));
        }
    }
}
