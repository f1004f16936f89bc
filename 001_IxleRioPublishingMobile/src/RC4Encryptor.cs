/*
 * Implements the RC4 stream cipher: a key schedule that shuffles a 256-entry permutation using the
 * password, then a generator whose keystream bytes are XORed with the data. XOR makes it
 * symmetric, so calling Encrypt again with the same password restores the input. The output has
 * the same length as the data; empty data gives an empty array.
 */
using System;

namespace IxleRio.Publishing.Mobile
{
    public static class RC4Encryptor
    {
        public static Byte[] Encrypt(Byte[] password, Byte[] data)
        {
            var keyLen = password.Length;
            var dataLen = data.Length;

            var key = new Int32[256];
            var pk = new Int32[256];
            var output = new Byte[data.Length];

            var i = 0;

            // Repeats the password across 256 slots. For example, with a 5-byte password, key[7] =
            // password[2]. An empty password fails here with DivideByZeroException from the modulo
            // by zero.
            for (; i < 256; i++)
            {
                key[i] = password[(i % keyLen)];
                pk[i] = i;
            }

            var j = 0;

            // Key scheduling: each step swaps pk[i] with an index that depends on the running sum
            // and the key byte. The permutation stays a reordering of 0–255.
            for (i = 0; i < 256; i++)
            {
                j = (j + pk[i] + key[i]) % 256;

                var temp = pk[i];
                pk[i] = pk[j];
                pk[j] = temp;
            }

            var s = 0;

            i = j = s = 0;

            // s plays the role of the generator's i counter. i only indexes data and output. Each
            // step moves s forward, adds pk[s] into j, swaps the two entries and picks the
            // keystream byte at (pk[s] + pk[j]) mod 256.
            for (; i < dataLen; i++)
            {
                s = (s + 1) % 256;
                j = (j + pk[s]) % 256;

                var temp = pk[s];
                pk[s] = pk[j];
                pk[j] = temp;

                var t = pk[(pk[s] + pk[j]) % 256];

                output[i] = (Byte)(data[i] ^ t);
            }

            return output;
        }
    }
}
