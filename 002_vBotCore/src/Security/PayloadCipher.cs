/*
 * Encrypts strings with AES under a 32-byte key that PBKDF2-SHA256 derives from a fixed secret and
 * a random per-message salt. The output is "v2:" followed by Base64 of salt, nonce and ciphertext.
 * Decrypt reverses this for prefixed input and sends anything else to a legacy path that uses a
 * fixed key and IV. FixedKey joins four byte fragments into the PBKDF2 password, and
 * BuildInternalKey stretches it. Salt, nonce and key buffers are zeroed in finally blocks, and
 * decryption failures return null rather than throwing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace vBot.Core.Security
{
    public static class PayloadCipher
    {
        private const string EnvelopePrefix = "v2:";
        private const int SaltSize = 16;
        private const int NonceSize = 16;
        private const int KeySize = 32;
        /// <summary>
        /// Changing this value, SaltSize, NonceSize or KeySize makes existing v2 envelopes
        /// undecryptable.
        /// </summary>
        private const int Pbkdf2Iterations = 120000;
        /// <summary>
        /// The UTF-8 byte length of these legacy values must stay a valid AES key size and exactly
        /// 16 for the IV. Otherwise setting Key or IV throws, and DecryptLegacyV1 returns null.
        /// </summary>
        private const string LegacyKey = "LEGACY_KEY_PLACEHOLDER_32_BYTES!";
        private const string LegacyIv = "LEGACY_IV_16BYT!";

        public static string Encrypt(string plainText)
        {
            // Null and empty pass through unchanged, which matches the identical check in Decrypt.
            if (string.IsNullOrEmpty(plainText))
                return plainText;

            // A fresh salt per call yields a different derived key each time, so encrypting the
            // same text twice gives different envelopes.
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
            byte[] derivedKey = null;

            try
            {
                derivedKey = BuildInternalKey(salt);

                using (var aes = Aes.Create())
                {
                    aes.Key = derivedKey;
                    // The nonce is used as the IV for the default AES mode (CBC with PKCS7
                    // padding).
                    aes.IV = nonce;

                    using (var ms = new MemoryStream())
                    using (var encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    using (var sw = new StreamWriter(cs))
                    {
                        sw.Write(plainText);
                        // Flush pushes the writer's buffered UTF-8 bytes into the CryptoStream.
                        // FlushFinalBlock then writes the padded last block; without it, ms would
                        // lack the final block.
                        sw.Flush();
                        cs.FlushFinalBlock();

                        byte[] cipher = ms.ToArray();
                        // Layout is bytes 0–15 salt, 16–31 nonce, then ciphertext. For example, a
                        // 5-character ASCII text pads to one 16-byte block, giving a 48-byte
                        // buffer and 64 Base64 characters after "v2:".
                        byte[] buffer = new byte[SaltSize + NonceSize + cipher.Length];
                        Buffer.BlockCopy(salt, 0, buffer, 0, SaltSize);
                        Buffer.BlockCopy(nonce, 0, buffer, SaltSize, NonceSize);
                        Buffer.BlockCopy(cipher, 0, buffer, SaltSize + NonceSize, cipher.Length);

                        return EnvelopePrefix + Convert.ToBase64String(buffer);
                    }
                }
            }
            finally
            {
                // This runs after the return value has been built, so zeroing salt and nonce does
                // not affect the copies already inside buffer.
                CryptographicOperations.ZeroMemory(salt);
                CryptographicOperations.ZeroMemory(nonce);
                if (derivedKey != null)
                    CryptographicOperations.ZeroMemory(derivedKey);
            }
        }

        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return cipherText;

            // The ordinal prefix check means any input without exactly "v2:" is treated as legacy
            // raw Base64.
            if (!cipherText.StartsWith(EnvelopePrefix, StringComparison.Ordinal))
            {
                return DecryptLegacyV1(cipherText);
            }

            try
            {
                byte[] buffer = Convert.FromBase64String(cipherText.Substring(EnvelopePrefix.Length));
                // At least one ciphertext byte must follow the 32 header bytes. A buffer of 32
                // bytes or fewer returns null.
                if (buffer.Length <= SaltSize + NonceSize)
                    return null;

                byte[] salt = new byte[SaltSize];
                byte[] nonce = new byte[NonceSize];

                Buffer.BlockCopy(buffer, 0, salt, 0, SaltSize);
                Buffer.BlockCopy(buffer, SaltSize, nonce, 0, NonceSize);

                byte[] payload = new byte[buffer.Length - SaltSize - NonceSize];
                Buffer.BlockCopy(buffer, SaltSize + NonceSize, payload, 0, payload.Length);

                byte[] derivedKey = null;
                try
                {
                    derivedKey = BuildInternalKey(salt);

                    using (var aes = Aes.Create())
                    {
                        aes.Key = derivedKey;
                        aes.IV = nonce;

                        using (var ms = new MemoryStream(payload))
                        using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                        using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                        using (var sr = new StreamReader(cs))
                        {
                            // ReadToEnd drives decryption and padding removal. A wrong key or
                            // corrupt data that breaks the padding throws, and the outer catch
                            // turns that into null.
                            return sr.ReadToEnd();
                        }
                    }
                }
                finally
                {
                    CryptographicOperations.ZeroMemory(salt);
                    CryptographicOperations.ZeroMemory(nonce);
                    if (derivedKey != null)
                        CryptographicOperations.ZeroMemory(derivedKey);
                }
            }
            catch
            {
                // Bad Base64, bad padding and any other exception all become null, the same as in
                // DecryptLegacyV1.
                return null;
            }
        }

        /// <summary>
        /// Expects plain Base64 with no prefix and no salt or nonce header, and decrypts it with
        /// the constant key and IV.
        /// </summary>
        private static string DecryptLegacyV1(string cipherText)
        {
            try
            {
                using (var aes = Aes.Create())
                {
                    aes.Key = Encoding.UTF8.GetBytes(LegacyKey);
                    aes.IV = Encoding.UTF8.GetBytes(LegacyIv);

                    using (var ms = new MemoryStream(Convert.FromBase64String(cipherText)))
                    using (var decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    using (var sr = new StreamReader(cs))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Runs 120000 PBKDF2-SHA256 iterations over the joined secret and the salt to produce
        /// KeySize (32) bytes. The secret is zeroed even if derivation throws.
        /// </summary>
        private static byte[] BuildInternalKey(byte[] salt)
        {
            byte[] secure = FixedKey();

            try
            {
                using (var kdf = new Rfc2898DeriveBytes(
                    secure, salt, Pbkdf2Iterations, HashAlgorithmName.SHA256))
                {
                    return kdf.GetBytes(KeySize);
                }
            }
            finally
            {
                CryptographicOperations.ZeroMemory(secure);
            }
        }

        /// <summary>
        /// Concatenates the fragments in a fixed order: internal, key seed, secure, IV seed.
        /// Reordering them changes the password and breaks every stored v2 envelope. The fragments
        /// are zeroed after copying, and the caller owns and must zero the returned array.
        /// </summary>
        private static byte[] FixedKey()
        {
            byte[] internalKey = InternalKeyBytes();
            byte[] keySeed = KeySeedBytes();
            byte[] secure = SecureBytes();
            byte[] ivSeed = IvSeedBytes();

            byte[] secret = new byte[internalKey.Length + keySeed.Length + secure.Length + ivSeed.Length];
            int offset = 0;

            Buffer.BlockCopy(internalKey, 0, secret, offset, internalKey.Length);
            offset += internalKey.Length;
            Buffer.BlockCopy(keySeed, 0, secret, offset, keySeed.Length);
            offset += keySeed.Length;
            Buffer.BlockCopy(secure, 0, secret, offset, secure.Length);
            offset += secure.Length;
            Buffer.BlockCopy(ivSeed, 0, secret, offset, ivSeed.Length);

            CryptographicOperations.ZeroMemory(internalKey);
            CryptographicOperations.ZeroMemory(keySeed);
            CryptographicOperations.ZeroMemory(secure);
            CryptographicOperations.ZeroMemory(ivSeed);
            return secret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] InternalKeyBytes()
        {
            // Each call allocates a new array, so zeroing the result in FixedKey never affects a
            // later call.
            return Encoding.UTF8.GetBytes("INTERNAL_KEY_PLACEHOLDER");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] KeySeedBytes()
        {
            return Encoding.UTF8.GetBytes("KEY_SEED_PLACEHOLDER");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] SecureBytes()
        {
            return Encoding.UTF8.GetBytes("SECURE_PART_PLACEHOLDER");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static byte[] IvSeedBytes()
        {
            return Encoding.UTF8.GetBytes("IV_SEED_PLACEHOLDER");
        }
    }
}
