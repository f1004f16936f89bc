using System;
using System.IO;

namespace IxleRio.Publishing.Mobile
{
    /// <summary>
    /// Implementation of LZ77 binary compression, adopted for mobile devices: repeating fragments are referenced
    /// within a limited history window, and the size of fragment is limited.
    /// </summary>
    public class LZ77Compressor
    {
        public const int WINDOW_SIZE = 2048; // search in history done in this window size
        public const int FRAG_MIN_SIZE = 3;  // <fragment offset> is 11 bits, the <fragment length> is 3
        public const int FRAG_MAX_SIZE = 10; // <fragment length> - 3 is stored in 3 bits

        public LZ77Compressor()
        {
        }

        /// <summary>
        /// Compress data using LZ compression.
        /// Return value is byte array containing compressed data.
        /// </summary>
        /// <param name="data">Source data to be compressed</param>
        public byte[] Compress(byte[] data)
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                Compress(data, 0, data.Length, outputStream);
                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Compress a range of given data into binary output stream.
        /// It is useful for calling in cycles with specified locations, lengths and output streams.
        /// </summary>
        /// <param name="data">Source data to be compressed</param>
        /// <param name="offset">Offset in data to start with</param>
        /// <param name="count">Length in bytes, i.e. ending index will be offset + count - 1</param>
        /// <param name="outputStream">Writeable output stream</param>
        public void Compress(byte[] data, int offset, int count, Stream outputStream)
        {
            int start = offset;
            int end = offset + count;

            for (int index = start; index < end; /*empty*/)
            {
                int fragmentPosition = -1;
                int fragmentLength = FRAG_MIN_SIZE;

                // compress current location index
                int lookupIndex = index - fragmentLength;
                int endLookupIndex = Math.Max(index - WINDOW_SIZE + 1, start);                
                while (index - start >= fragmentLength && end - index >= fragmentLength && fragmentLength <= FRAG_MAX_SIZE)
                {
                    int foundIndex = FindLastIndex(data, lookupIndex, endLookupIndex, index, fragmentLength);
                    if (foundIndex < 0) // no luck with this length of fragment in data
                    {
                        break;
                    }
                    else // try a longer fragment to find the longest match within limited length <= FRAG_MAX_SIZE
                    {
                        fragmentPosition = foundIndex;
                        fragmentLength++;
                        lookupIndex = Math.Min(fragmentPosition, index - fragmentLength);
                    }
                }

                // if fragment of sufficient length coherency found
                if (fragmentLength > FRAG_MIN_SIZE)
                {
                    fragmentLength--; // fragment search was done for fragmentLength + 1, reduce 

                    // pack the fragment => 2 bytes: 2 bits => 10 (Control bits), 11 bits => <Fragment Offset>, 3 bits => <Fragment Length> - 3
                    ushort fragmentCode = (ushort)((1 << 15) | ((index - fragmentPosition) << 3) | (fragmentLength - FRAG_MIN_SIZE));
                    outputStream.WriteByte((byte)(fragmentCode >> 8));
                    outputStream.WriteByte((byte)(fragmentCode & 0xff));

                    index += fragmentLength;
                }
                else
                {
                    if (data[index] == (byte)' ') // advanced manipulations with space and next char byte in [64, 128)
                    {
                        if (index < end - 1 && (data[index + 1] >= (byte)'@' && data[index + 1] < (byte)0x80))
                        {
                            // 1 byte instead of 2: 1 bit => 1 (Control bit) followed by the 7 bits of the next char in [64, 128)
                            outputStream.WriteByte((byte)(data[index + 1] ^ 0x80));
                            index += 2;
                        }
                        else
                        {
                            outputStream.WriteByte(data[index]);
                            index++;
                        }

                        continue;
                    }

                    if (data[index] == 0 || (data[index] > 8 && data[index] < 0x80)) // singular byte in (8, 128) or 0
                    {                        
                        // don't need to do anything in this case
                        outputStream.WriteByte(data[index]);
                        index++;
                        continue;
                    }

                    // locate block of up to 8 bytes in [1, 8] or [128, 256)
                    int blockIndex = index + 1;
                    for (; blockIndex - index < 8 && blockIndex < end && (data[blockIndex] >= (byte)0x80 || (data[blockIndex] > 0 && data[blockIndex] <= 8)); blockIndex++) ;

                    // must store the sequence length at the beginning of sequence
                    // Control Byte => <Sequence Length> in [1, 8]
                    outputStream.WriteByte((byte)(blockIndex - index));

                    // and then pack the entire sequence
                    outputStream.Write(data, index, blockIndex - index);

                    index = blockIndex;
                }
            }
        }

        /// <summary>
        /// Decompress data compressed by LZ decompression.
        /// Output parameter is a stream being filled with decompressed data.
        /// </summary>
        /// <param name="data">Compressed data</param>
        /// <param name="outputStream">Output stream</param>
        public void Decompress(byte[] data, Stream outputStream)
        {
            using (MemoryStream inputStream = new MemoryStream(data))
            {
                Decompress(inputStream, outputStream);
            }

        }

        /// <summary>
        /// Decompress data compressed by LZ decompression.
        /// Return value is byte array of decompressed  data.
        /// </summary>
        /// <param name="data">Compressed data</param>
        public byte[] Decompress(byte[] data)
        {
            using (MemoryStream outputStream = new MemoryStream())
            {
                Decompress(data, outputStream);
                return outputStream.ToArray();
            }
        }

        public void Decompress(Stream inputStream, Stream outputStream)
        {
            byte[] buffer = new byte[Math.Max(8, FRAG_MAX_SIZE)];

            int controlByte;
            while ((controlByte = inputStream.ReadByte()) >= 0)
            {
                if (controlByte < 128)
                {
                    if (controlByte <= 8 && controlByte > 0)
                    {
                        int length = inputStream.Read(buffer, 0, controlByte);
                        if (length != controlByte)
                        {
                            throw new ApplicationException(string.Format("Incorrect input stream encoding at position {0}: expected to unpack a sequence of {1} byte(s) while actually only {2} byte(s) were available.",
                                inputStream.Position, controlByte, length));
                        }
                        outputStream.Write(buffer, 0, controlByte);
                    }
                    else
                    {
                        outputStream.WriteByte((byte)controlByte);
                    }
                }
                else if (controlByte < 192) // byte in [128, 192) range
                {
                    int nextByte = inputStream.ReadByte();
                    if (nextByte < 0)
                    {
                        throw new ApplicationException("Unexpectedly reached end of stream while trying to retrieve 2-byte repeating fragment reference.");
                    }

                    // decompress the fragment => 2 bytes: 2 bits => 10 (Control bits), 11 bits => <Fragment Offset>, 3 bits => <Fragment Length> - 3
                    ushort fragmentCode = (ushort)(controlByte << 8 | nextByte);
                    int fragmentOffset = (fragmentCode & 0x3ff8) >> 3;
                    int fragmentLength = (fragmentCode & 0x0007) + FRAG_MIN_SIZE;
                    long savePosition = outputStream.Position;
                    outputStream.Seek(-fragmentOffset, SeekOrigin.Current);
                    outputStream.Read(buffer, 0, fragmentLength);
                    outputStream.Seek(savePosition, SeekOrigin.Begin);
                    outputStream.Write(buffer, 0, fragmentLength);
                }
                else
                {
                    outputStream.WriteByte((byte)' ');
                    outputStream.WriteByte((byte)(controlByte ^ 0x80));
                }
            }
        }

        // helper function to find the last occurrence of the fragment, searching backwards
        private int FindLastIndex(byte[] data, int startIndex, int endIndex, int fragIndex, int fragSize)
        {
            for (int index = startIndex; index >= endIndex; --index)
            {
                int length = 0;
                for (; length < fragSize && data[index + length] == data[fragIndex + length]; length++) ;
                if (length == fragSize)
                {
                    return index;
                }
            }

            return -1;
        }
    }
}
