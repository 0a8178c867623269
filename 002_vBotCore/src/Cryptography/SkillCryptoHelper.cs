/*
 * Additive byte-by-byte transform whose key byte comes from two tables indexed by a running key.
 * Decryption adds that byte and encryption subtracts it, so each reverses the other from the same
 * starting key.
 */
using System;
using System.IO;

namespace vBot.Core.Cryptography
{
    /// <summary>
    /// Additive stream cipher for skill data, keyed by two tables and a running key.
    /// </summary>
    public static class SkillCryptoHelper
    {
        private const string Message = "Failed to read from inputStream";

        private static readonly byte[] HashTable1 = Garbage.SkillTable1;
        private static readonly byte[] HashTable2 = Garbage.SkillTable2;

        public static void DecryptStream(Stream inputStream, Stream outputStream, int baseKey)
        {
            // Length is the whole stream length, so the input must be seekable and positioned at
            // its start, or the read below runs out and throws.
            long length = inputStream.Length;
            outputStream.SetLength(length);

            for (int num = 0; num < length; ++num)
            {
                // The offset is the difference of two table entries, so it lies between -255 and
                // 255. baseKey must stay non-negative for the remainders to be valid indexes.
                int num2 = HashTable1[baseKey % Garbage.SkillTable1.Length] -
                           HashTable2[baseKey % Garbage.SkillTable2.Length];

                int num3 = inputStream.ReadByte();
                if (num3 == -1)
                    throw new Exception(Message);

                // The byte cast keeps the low eight bits, so 250 plus 10 gives 4, and encrypting 4
                // with the same offset gives back 250.
                outputStream.WriteByte((byte)(num3 + num2));

                ++baseKey;
            }
        }

        public static void EncryptStream(Stream inputStream, Stream outputStream, int baseKey)
        {
            long length = inputStream.Length;
            outputStream.SetLength(length);

            for (int num = 0; num < length; ++num)
            {
                int num2 = HashTable1[baseKey % Garbage.SkillTable1.Length] -
                           HashTable2[baseKey % Garbage.SkillTable2.Length];

                int num3 = inputStream.ReadByte();
                if (num3 == -1)
                    throw new Exception(Message);

                outputStream.WriteByte((byte)(num3 - num2));

                ++baseKey;
            }
        }
    }
}
