/*
 * Hashes a string's UTF-8 bytes with SHA-256 and returns the digest as lowercase hexadecimal.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace vBot.Core.Cryptography
{
    public class Sha256
    {
        public static string ComputeHash(string rawData)
        {
            // Create a SHA256
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // ComputeHash - returns byte array
                var bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                // Convert byte array to a string
                StringBuilder builder = new StringBuilder();
                // Each of the 32 digest bytes becomes two hex digits, for example 10 as "0a",
                // giving a 64-character string.
                for (int i = 0; i < bytes.Length; i++)
                    builder.Append(bytes[i].ToString("x2"));

                return builder.ToString();
            }
        }
    }
}
