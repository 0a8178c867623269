using System.Security.Cryptography;
using System.Text;

namespace vBot.Core.Dump
{
    public static partial class DumpCrypto
    {
        /// <summary>
        /// The 256-bit AES key: SHA-256 of a fixed label, so a dump written on one machine reads
        /// back on any other (the support side decrypts what users send).
        /// </summary>
        private static byte[] DeriveKey()
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(Encoding.UTF8.GetBytes("vBot.Core.Dump/" + FILE_MAGIC.ToString("X8")));
        }
    }
}
