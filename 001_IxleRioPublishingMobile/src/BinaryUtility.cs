/*
 * Turns unsigned integers into big-endian bytes, strings into ASCII bytes, and longs into a
 * variable-width integer that uses a high-bit marker, writing the results into caller-owned
 * buffers at a given offset. Each Write overload gets its bytes from the matching GetBytes and
 * copies them with Array.Copy, so the caller must leave enough room past the offset or the copy
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace IxleRio.Publishing.Mobile
{
    internal static class BinaryUtility
    {
        public enum VWIDirection
        {
            Forward,
            Backward
        }

        public static void Write(byte[] buffer, int offset, uint value)
        {
            byte[] bytes = GetBytes(value);
            Array.Copy(bytes, 0, buffer, offset, 4);
        }

        public static void Write(byte[] buffer, int offset, ushort value)
        {
            byte[] bytes = GetBytes(value);
            Array.Copy(bytes, 0, buffer, offset, 2);
        }

        public static void Write(byte[] buffer, int offset, string value)
        {
            byte[] bytes = GetBytes(value);
            Array.Copy(bytes, 0, buffer, offset, bytes.Length);
        }

        /// <summary>
        /// BitConverter returns host byte order, so reversing on little-endian hosts gives
        /// big-endian output on any host; for example, 0x01020304 becomes 01 02 03 04.
        /// </summary>
        public static byte[] GetBytes(uint value)
        {
            byte[] result = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(result);
            }
            return result;
        }

        public static byte[] GetBytes(ushort value)
        {
            byte[] result = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(result);
            }
            return result;
        }

        public static byte[] GetBytes(string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        /// Emits 7-bit groups with the most significant group first. For 300 the groups are 0x02
        /// and 0x2C; Forward sets the high bit on the last byte (02 AC) and Backward sets it on the
        /// first (82 2C). Zero still yields one byte, 0x80, because the loop body runs before the
        /// test.
        /// </summary>
        public static byte[] ConvertToVWI(long value, VWIDirection direction)
        {
            List<byte> bytes = new List<byte>();
            do
            {
                bytes.Add((byte)(value & 0x7f));
                value >>= 7;
            }
            while (value > 0);
            bytes.Reverse();
            if (direction == VWIDirection.Forward)
            {
                bytes[bytes.Count - 1] |= 0x80;
            }
            else
            {
                bytes[0] |= 0x80;
            }
            return bytes.ToArray();
        }
    }
}
