/*
 * Keeps one remembered login on disk across runs. SaveCredentials turns email, password and the
 * current hardware ID into JSON, encrypts it with AES under a key derived from that hardware ID,
 * wraps the result with Windows DPAPI for the current user, and writes it to a single file.
 * LoadCredentials undoes the layers in reverse order and returns the pair only when the stored
 * hardware ID still matches. It deletes the file when the IDs differ or decryption throws a
 * CryptographicException. Before loading, a file found only at the older path is rewritten into
 * the current file once and then removed.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace vBot.Core.Auth
{
    public static class CredentialStore
    {
        /// <summary>
        /// Built by GetStorageFolder, which despite its name returns the file path, not the folder.
        /// </summary>
        private static readonly string _rememberFilePath;
        private static readonly string _rememberFilePathOld;
        /// <summary>
        /// Protect and Unprotect must receive the same entropy bytes, so changing them makes every
        /// existing file undecryptable and LoadCredentials then deletes it.
        /// </summary>
        private static readonly byte[] _entropy;
        private static string GetStorageFolder()
        {
            // Creates the folder under a special folder chosen by ConstantProvider.ned(30) if it
            // is missing, so the write in SaveCredentials finds its directory.
            string path = Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)ConstantProvider.ned(30)), "vBot");
            if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            return Path.Combine(path, "login_data.enc");
        }

        public static void Save(string username, string password) => SaveCredentials(username, password);

        public static void SaveCredentials(string username, string password)
        {
            try
            {
                // The hardware ID is both stored in the JSON and used as the AES password, so the
                // file decrypts only where the same ID is reported.
                string machineId = HardwareIdProvider.GetHardwareId();
                var data = new StoredCredentials
                {
                    Email = username,
                    Password = password,
                    MachineId = machineId
                };
                string json = JsonConvert.SerializeObject(data);
                // AES is applied first and DPAPI second; readers must call Unprotect before
                // AES_Decrypt.
                byte[] encrypted = ProtectedData.Protect(AES_Encrypt(Encoding.UTF8.GetBytes(json), machineId), _entropy, DataProtectionScope.CurrentUser);
                // Overwrites any earlier file, so only one login is kept.
                File.WriteAllBytes(_rememberFilePath, encrypted);
                Logger2.npu(StringTable.ndx(73205));
            }
            catch (Exception ex)
            {
                // Errors are only logged; the caller gets no sign that nothing was saved.
                ErrorLogger.noh("Failed to save auto login: " + ExceptionFormatter.nod(ex));
            }
        }

        public static (string email, string password)? LoadCredentials()
        {
            // Runs first so that a login found only at the old path is written to the current path
            // and read below in the same call.
            MigrateLegacyRememberedLogin();
            if (!File.Exists(_rememberFilePath))
            {
                return null;
            }
            try
            {
                byte[] encrypted = File.ReadAllBytes(_rememberFilePath);
                string machineId = HardwareIdProvider.GetHardwareId();
                byte[] arraydata = AES_Decrypt(ProtectedData.Unprotect(encrypted, _entropy, DataProtectionScope.CurrentUser), machineId);
                var data = JsonConvert.DeserializeObject<StoredCredentials>(Encoding.UTF8.GetString(arraydata));
                // Null data or an empty email falls through to return null and leaves the file in
                // place.
                if (data != null && !string.IsNullOrEmpty(data.Email))
                {
                    // A file that decrypts but carries a different ID is removed, so later calls
                    // stop retrying it.
                    if (data.MachineId != machineId)
                    {
                        Logger3.odt("hi8");
                        DeleteCredentials();
                        return null;
                    }
                    return (data.Email, data.Password);
                }
            }
            catch (CryptographicException)
            {
                // A DPAPI failure, for example under another Windows user, or an AES padding error
                // lands here, and the file is deleted.
                Logger3.odt("hi5");
                DeleteCredentials();
            }
            catch (Exception ex)
            {
                // Other errors, such as malformed JSON, are logged and the file is kept.
                ErrorLogger.noh("Failed to load auto login: " + ExceptionFormatter.nod(ex));
                Logger3.odt("hitass");
            }
            return null;
        }

        private static void MigrateLegacyRememberedLogin()
        {
            // Skipped when the current file already exists, so a newer login is not replaced, or
            // when no old file exists.
            if (File.Exists(_rememberFilePath) || !File.Exists(_rememberFilePathOld))
            {
                return;
            }
            try
            {
                byte[] encrypted = File.ReadAllBytes(_rememberFilePathOld);
                string machineId = HardwareIdProvider.GetHardwareId();
                byte[] arraydata = AES_Decrypt(ProtectedData.Unprotect(encrypted, _entropy, DataProtectionScope.CurrentUser), machineId);
                var data = JsonConvert.DeserializeObject<StoredCredentials>(Encoding.UTF8.GetString(arraydata));
                if (data != null && !string.IsNullOrEmpty(data.Email) && !(data.MachineId != machineId))
                {
                    SaveCredentials(data.Email, data.Password);
                }
            }
            catch
            {
            }
            finally
            {
                try
                {
                    // The old file is removed whether or not migration worked, so an unreadable
                    // one is discarded silently.
                    File.Delete(_rememberFilePathOld);
                }
                catch
                {
                }
            }
        }

        public static void Clear() => DeleteCredentials();

        public static void DeleteCredentials()
        {
            try
            {
                if (File.Exists(_rememberFilePath))
                {
                    File.Delete(_rememberFilePath);
                    Logger2.npu("Cleared auto login");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The output is the 16-byte random IV followed by the CBC ciphertext; AES_Decrypt relies
        /// on this exact prefix.
        /// </summary>
        private static byte[] AES_Encrypt(byte[] bytesToEncrypt, string passwordBytes)
        {
            byte[] array = Array.Empty<byte>();
            using Aes aes = Aes.Create();
            aes.KeySize = ConstantProvider.ned(138);
            // The salt depends only on the password and a fixed suffix, so decryption can rebuild
            // it from the hardware ID without storing it.
            byte[] salt = SingletonHolder316.qqz(Encoding.UTF8.GetBytes(passwordBytes + StringTable.ndx(73460)));
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, salt, ConstantProvider.ned(530), SingletonHolder288.qov()))
            {
                // 32 bytes give a 256-bit key; assigning Key overrides the KeySize set above.
                aes.Key = key.GetBytes(32);
                aes.GenerateIV();
                using ICryptoTransform transform = aes.CreateEncryptor();
                using MemoryStream ms = new MemoryStream();
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cryptoStream = new CryptoStream(ms, transform, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(bytesToEncrypt, 0, bytesToEncrypt.Length);
                    // Writes the PKCS7-padded last block before the stream is read, e.g. 40
                    // plaintext bytes become 48 ciphertext bytes, 64 with the IV.
                    cryptoStream.FlushFinalBlock();
                }
                array = ms.ToArray();
            }
            return array;
        }

        private static byte[] AES_Decrypt(byte[] bytesToDecrypt, string passwordBytes)
        {
            byte[] array = Array.Empty<byte>();
            using Aes aes = Aes.Create();
            aes.KeySize = ConstantProvider.ned(138);
            // Salt, iteration count and hash must match AES_Encrypt, or the derived key differs.
            byte[] salt = SingletonHolder316.qqz(Encoding.UTF8.GetBytes(passwordBytes + StringTable.ndx(73460)));
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(passwordBytes, salt, ConstantProvider.ned(530), SingletonHolder288.qov());
            aes.Key = key.GetBytes(32);
            byte[] iv = new byte[16];
            // Input shorter than 16 bytes makes BlockCopy throw, which both callers catch.
            Buffer.BlockCopy(bytesToDecrypt, 0, iv, 0, 16);
            aes.IV = iv;
            using ICryptoTransform transform = aes.CreateDecryptor();
            using MemoryStream ms = new MemoryStream(bytesToDecrypt, 16, bytesToDecrypt.Length - 16);
            using (CryptoStream cryptoStream = new CryptoStream(ms, transform, CryptoStreamMode.Read))
            {
                using MemoryStream outStream = new MemoryStream();
                // Reading to the end strips the padding; a wrong key usually fails here with
                // CryptographicException.
                cryptoStream.CopyTo(outStream);
                array = outStream.ToArray();
            }
            return array;
        }

        static CredentialStore()
        {
            // The static constructor runs before any member is used, so the folder exists and the
            // paths are set by the first call.
            _rememberFilePath = GetStorageFolder();
            _entropy = Encoding.UTF8.GetBytes("7a9d#2f1@b5c8*09pa");
            _rememberFilePathOld = FileLocator.ocx(AppDataPathProvider.orh(UserNameProvider.opj()), "ike", "login_data.enc");
        }

        /// <summary>
        /// The JSON keys are these property names, since no attributes rename them.
        /// </summary>
        public class StoredCredentials
        {
            public string Email { get; set; }

            public string Password { get; set; }

            public string MachineId { get; set; }
        }
    }
}
