/*
 * Writes a MOBI book as a Palm database. MobiContext builds all the records up front; the
 * publisher then writes a 78-byte header, a table that gives the offset of each record, and
 * finally the record bytes in the same order. The offsets in the table are absolute stream
 * positions, so the header has to be written first. Disposing the BinaryWriter also closes the
 * output stream it was given.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace IxleRio.Publishing.Mobile
{
    public sealed class MobiPublisher : Publisher
    {
        public MobiPublisher()
            : this(null)
        { }

        public MobiPublisher(IPublisherSettings settings)
            : base(settings, PublicationFormat.MOBI)
        { }

        /// <summary>
        /// The issue name becomes the database name, and "BOOKMOBI" is written as the type field.
        /// </summary>
        internal override void PublishInternal(MobileLayoutInfo mobileLayoutInfo, ClientInfo clientInfo, Stream outputStream, IDeviceProfileSettings deviceProfile)
        {
            MobiContext context = new MobiContext(mobileLayoutInfo, clientInfo, deviceProfile);

            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                // The record count is needed in the header, so every record must already exist
                // before anything is written.
                WritePDBHeader(writer, mobileLayoutInfo.Issue, "BOOKMOBI", context.Records.Count);
                WritePDBRecords(writer, context.Records);
            }
        }

        private void WritePDBHeader(BinaryWriter writer, string databaseName, string databaseType, int recordCount)
        {
            // Fixed header layout: name at 0 (32 bytes), dates at 36 and 40, type at 60, count at
            // 68 and 76. Fields that are not written stay zero.
            byte[] data = new byte[78];
            Array.Clear(data, 0, data.Length);

            // Keeping at most 31 characters leaves the last of the 32 bytes as the zero
            // terminator.
            if (databaseName.Length > 31)
                databaseName = databaseName.Substring(0, 31);

            //The name field is stored in a 32 byte array.
            //The byte array must be null terminated.
            //Space characters are not supported, so we must replace them with underscores:
            BinaryUtility.Write(data, 0, databaseName.Replace(' ', '_'));

            // Seconds since 1970 measured in local time, cast to a 32-bit unsigned value.
            uint timestamp = (uint)DateTime.Now.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local)).TotalSeconds;
            BinaryUtility.Write(data, 36, timestamp); //Datebase creation date
            BinaryUtility.Write(data, 40, timestamp); //Datebase modification date

            //The database type in an 8 byte array
            BinaryUtility.Write(data, 60, databaseType);

            //Number of records
            BinaryUtility.Write(data, 68, (uint)recordCount);
            // The record count is also written as a 16-bit value here; more than 65535 records
            // would be truncated in this field.
            BinaryUtility.Write(data, 76, (ushort)recordCount);

            writer.Write(data);
        }

        private void WritePDBRecords(BinaryWriter writer, ICollection<byte[]> records)
        {
            // Each record takes 8 bytes in the table (4 for the offset, 4 for the index), and 2
            // zero bytes follow the table.
            byte[] recordInfo = new byte[records.Count * 8 + 2];
            Array.Clear(recordInfo, 0, recordInfo.Length);

            // Offsets start after the table. For 3 records with the header at stream start, the
            // table is 26 bytes and the first offset is 78+26 = 104.
            uint offset = (uint)(writer.BaseStream.Position + recordInfo.Length);
            int i = 0;

            foreach (byte[] record in records)
            {
                BinaryUtility.Write(recordInfo, i * 8, offset);
                // The second word holds the record's zero-based index.
                BinaryUtility.Write(recordInfo, i * 8 + 4, (uint)i);

                i++;

                // Each record starts where the one before it ends; the write loop below must go
                // through the records in the same order so that these offsets stay correct.
                offset += (uint)record.Length;
            }

            writer.Write(recordInfo);

            foreach (byte[] record in records)
            {
                writer.Write(record);
            }
        }
    }
}
