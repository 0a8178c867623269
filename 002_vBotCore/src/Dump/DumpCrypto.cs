/*
 * Encrypts and decrypts dump data as AES-256-CBC blocks, each stored as its own random IV followed
 * by the ciphertext. A dump file starts with a four-byte magic value, followed by records made of
 * a four-byte length and that many bytes of block data. DecryptFile checks the magic, reads the
 * records in order, decrypts each one and joins their UTF-8 text. The key comes from DeriveKey,
 * which is computed once on first use and shared by all calls.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace vBot.Core.Dump
{
    public static partial class DumpCrypto
    {
        public const uint FILE_MAGIC = 0x45444256; // "VBDE" in ASCII

        public const int MAGIC_SIZE = 4;
        public const int BLOCK_LEN_SIZE = 4;
        public const int IV_SIZE = 16;

        /// <summary>
        /// Produced in the machine's byte order, the same order IsDumpFile uses to read the value
        /// back.
        /// </summary>
        public static readonly byte[] MAGIC_BYTES = BitConverter.GetBytes(FILE_MAGIC);

        /// <summary>
        /// ExecutionAndPublication makes DeriveKey run at most once, even when several threads
        /// request the key at the same time.
        /// </summary>
        private static readonly Lazy<byte[]> _key = new Lazy<byte[]>(DeriveKey, LazyThreadSafetyMode.ExecutionAndPublication);

        public static bool IsDumpFile(byte[] data)
        {
            // Only the leading four bytes are compared; the block records after them are not
            // checked.
            if (data.Length < 4) return false;
            return BitConverter.ToUInt32(data, 0) == FILE_MAGIC;
        }

        public static byte[] EncryptBlock(byte[] plainData)
        {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Key = _key.Value;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // Each block gets a fresh random IV, so identical plaintexts encrypt differently; the
            // IV is stored in front so that DecryptBlock can read it back.
            aes.GenerateIV();

            using var encryptor = aes.CreateEncryptor();
            var encrypted = encryptor.TransformFinalBlock(plainData, 0, plainData.Length);

            // For example, 20 plaintext bytes pad to 32 bytes of ciphertext, and with the 16-byte
            // IV the block is 48 bytes.
            var result = new byte[IV_SIZE + encrypted.Length];
            Buffer.BlockCopy(aes.IV, 0, result, 0, IV_SIZE);
            Buffer.BlockCopy(encrypted, 0, result, IV_SIZE, encrypted.Length);

            return result;
        }

        public static byte[] DecryptBlock(byte[] blockData)
        {
            // A block needs the IV plus at least one byte; ciphertext that is corrupt or has bad
            // padding throws from TransformFinalBlock instead.
            if (blockData.Length < IV_SIZE + 1)
                throw new InvalidDataException("Block too small");

            var iv = new byte[IV_SIZE];
            Buffer.BlockCopy(blockData, 0, iv, 0, IV_SIZE);

            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Key = _key.Value;
            aes.IV = iv;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using var decryptor = aes.CreateDecryptor();
            return decryptor.TransformFinalBlock(blockData, IV_SIZE, blockData.Length - IV_SIZE);
        }

        public static string DecryptFile(Stream stream)
        {
            // leaveOpen keeps the caller's stream open; the path overload disposes its own stream.
            using var reader = new BinaryReader(stream, Encoding.UTF8, leaveOpen: true);

            // Uses Length and Position, so the stream must support seeking.
            if (stream.Length < 4)
                throw new InvalidDataException("File too small");

            uint magic = reader.ReadUInt32();
            if (magic != FILE_MAGIC)
                throw new InvalidDataException($"Invalid magic: 0x{magic:X6}");

            var result = new StringBuilder();

            // The loop stops quietly on a partial length field, a zero or out-of-bound length, or
            // a truncated block, and returns the text decrypted so far; a block that fails to
            // decrypt throws.
            while (stream.Position < stream.Length)
            {
                if (stream.Length - stream.Position < 4)
                    break;

                uint blockLen = reader.ReadUInt32();
                if (blockLen == 0 || blockLen > FILE_MAGIC) // sanity check
                    break;

                if (stream.Length - stream.Position < blockLen)
                    break;

                var block = reader.ReadBytes((int)blockLen);
                var plain = DecryptBlock(block);
                result.Append(Encoding.UTF8.GetString(plain));
            }

            return result.ToString();
        }

        public static string DecryptFile(string filePath)
        {
            using var fileStream = File.OpenRead(filePath);
            return DecryptFile(fileStream);
        }
    }
}
