/*
 * Encrypts and decrypts navigation graph files with AES-256 in CBC mode and PKCS7 padding, framing
 * each result as a 4-byte marker, a fresh 16-byte IV and the ciphertext. Readers use OpenRead or
 * AutoDecrypt, which check the marker and pass unmarked data through unchanged, so plain and
 * encrypted files load the same way. Writers go through Encrypt, either directly, through
 * WriteEncrypted, or in bulk through EncryptDirectory. Every path shares one key held in a lazy
 * field, built once on first use even under concurrent callers.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace vBot.NavMeshApi.NavGraph
{
    // ============================================================
    //  NavGraphCrypto — AES-256-CBC encriptação de .gz / .dat
    //
    //  Formato do arquivo criptografado:
    //    [0..3]   magic
    //    [4..19]  IV      (16 bytes)
    //    [20..]   payload AES-CBC
    // ============================================================

    public static partial class NavGraphCrypto
    {
        // -- Formato
        private const uint MAGIC_ENC = 0x4547_564Eu;  // "NVGE"
        private const uint MAGIC_ENC2 = 0x4752_564Eu; // "NVRG"
        /// <summary>
        /// Decrypt uses this both to reject shorter input and as the ciphertext offset; Encrypt
        /// puts the IV at offset 4, so marker plus IV fill exactly these 20 bytes.
        /// </summary>
        private const int HEADER_LEN = 20;            // magic(4) + IV(16)

        // -- Chave AES-256 via Lazy (inicializada tarde, thread-safe)
        private static readonly Lazy<byte[]> s_key = new(
            () => DeriveAesKey(),
            LazyThreadSafetyMode.ExecutionAndPublication);

        // ----------------------------------------------------------
        //  IsEncrypted — verifica os magic bytes no início dos dados
        // ----------------------------------------------------------
        public static bool IsEncrypted(byte[] data)
        {
            // Inputs under 4 bytes cannot hold the marker and count as plain; a null array throws
            // here.
            if (data.Length < 4) return false;
            // Only the marker is checked, so plain data that happens to begin with the same four
            // bytes is treated as encrypted.
            return BitConverter.ToUInt32(data, 0) == MAGIC_ENC;
        }

        // ----------------------------------------------------------
        //  Encrypt — AES-256-CBC + prefixo de magic + IV
        // ----------------------------------------------------------
        public static byte[] Encrypt(byte[] plainData)
        {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = s_key.Value;
            // A new random IV on each call means encrypting the same data twice yields different
            // bytes, so ciphertexts cannot be compared to detect equal content.
            aes.GenerateIV();

            using var enc = aes.CreateEncryptor();
            // PKCS7 always adds 1 to 16 bytes, so 100 bytes become 112 and 96 also become 112,
            // giving a 132-byte result once the header is added.
            byte[] cipher = enc.TransformFinalBlock(plainData, 0, plainData.Length);

            // Formato: magic(4) + IV(16) + payload
            var result = new byte[HEADER_LEN + cipher.Length];
            // These four bytes are what IsEncrypted and Decrypt compare against the marker.
            BinaryPrimitives.WriteUInt32LittleEndian(result.AsSpan(0, 4), MAGIC_ENC);
            Buffer.BlockCopy(aes.IV, 0, result, 4, 16);
            Buffer.BlockCopy(cipher, 0, result, HEADER_LEN, cipher.Length);
            return result;
        }

        // ----------------------------------------------------------
        //  Decrypt — recebe bytes criptografados, retorna plaintext
        // ----------------------------------------------------------
        public static byte[] Decrypt(byte[] encryptedData)
        {
            // Only room for the header is guaranteed here; a payload of bad length, bad padding or
            // the wrong key fails later in TransformFinalBlock with a CryptographicException.
            if (encryptedData.Length < HEADER_LEN)
                throw new InvalidDataException("NavGraphCrypto: dados muito curtos para conter header criptografado.");

            uint magic = BitConverter.ToUInt32(encryptedData, 0);

            // Unlike AutoDecrypt, plain data passed here directly throws instead of passing
            // through.
            if (magic != MAGIC_ENC)
                throw new InvalidDataException(
                    $"NavGraphCrypto: magic inválido 0x{magic:X8}");

            var iv = new byte[16];
            Buffer.BlockCopy(encryptedData, 4, iv, 0, 16);

            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = s_key.Value;
            aes.IV = iv;

            using var dec = aes.CreateDecryptor();
            // Decrypts straight from offset 20 to the end of the input array, without copying the
            // ciphertext out first.
            return dec.TransformFinalBlock(encryptedData, HEADER_LEN, encryptedData.Length - HEADER_LEN);
        }

        // ----------------------------------------------------------
        //  AutoDecrypt — decripta automaticamente se o arquivo estiver
        //  criptografado, senão retorna os dados como estão.
        // ----------------------------------------------------------
        public static byte[] AutoDecrypt(byte[] data)
        {
            // For plain input the same array instance is returned, so changing the result also
            // changes the caller's input.
            return IsEncrypted(data) ? Decrypt(data) : data;
        }

        // ----------------------------------------------------------
        //  OpenRead — retorna MemoryStream com conteúdo descriptografado
        //  (ou conteúdo original se não estiver criptografado)
        // ----------------------------------------------------------
        public static MemoryStream OpenRead(string filePath)
        {
            byte[] raw = File.ReadAllBytes(filePath);
            byte[] plain = AutoDecrypt(raw);
            // The whole file sits in memory behind a read-only stream.
            return new MemoryStream(plain, writable: false);
        }

        // ----------------------------------------------------------
        //  WriteEncrypted — criptografa plainData e escreve em filePath
        // ----------------------------------------------------------
        public static void WriteEncrypted(string filePath, byte[] plainData)
        {
            // No marker check is made, so passing data that is already encrypted wraps it a second
            // time.
            File.WriteAllBytes(filePath, Encrypt(plainData));
        }

        // ----------------------------------------------------------
        //  EncryptDirectory — encripta todos os .dat e .gz de um diretório.
        //  Arquivos já encriptados são ignorados.
        // ----------------------------------------------------------
        public static (int encrypted, int skipped, int errors) EncryptDirectory(string directoryPath)
        {
            // Only files directly in the folder are listed, not subfolders.
            var files = Directory.GetFiles(directoryPath, "*.dat")
                .Concat(Directory.GetFiles(directoryPath, "*.gz"))
                .ToArray();

            int encrypted = 0, skipped = 0, errors = 0;

            foreach (var file in files)
            {
                try
                {
                    byte[] raw = File.ReadAllBytes(file);
                    // The marker check makes reruns harmless: files done earlier are counted as
                    // skipped.
                    if (IsEncrypted(raw)) { skipped++; continue; }

                    byte[] enc = Encrypt(raw);

                    // Verificação: garante que o ciphertext decripta de volta ao original
                    // antes de sobrescrever o arquivo.
                    byte[] verify = Decrypt(enc);
                    // Plaintexts are compared, since the random IV makes ciphertexts differ on
                    // every run.
                    if (!raw.AsSpan().SequenceEqual(verify))
                    {
                        Console.WriteLine("[NavGraphCrypto] Verificação AES falhou, arquivo NÃO sobrescrito: " + Path.GetFileName(file));
                        errors++;
                        continue;
                    }

                    File.WriteAllBytes(file, enc);
                    encrypted++;
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"[NavGraphCrypto] Erro em '{Path.GetFileName(file)}': {ex.Message}");
                    // A failure on one file is counted and the loop moves on to the rest.
                    errors++;
                }
            }

            // Limpa .tmp residuais
            var tmps = Directory.GetFiles(directoryPath, "*.tmp");
            foreach (var tmp in tmps)
            {
                try
                {
                    // Deletion failures are silently ignored and do not add to the error count.
                    File.Delete(tmp);
                    Console.WriteLine($"[NavGraphCrypto] Removido residual: {Path.GetFileName(tmp)}");
                }
                catch { }
            }

            Console.WriteLine($"[NavGraphCrypto] EncryptDirectory: " +
                              $"{encrypted} encriptados, {skipped} ignorados, {errors} erros.");
            // The three counts together equal the number of .dat and .gz files found.
            return (encrypted, skipped, errors);
        }
    }
}
