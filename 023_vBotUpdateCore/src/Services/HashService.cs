/*
 * Computes SHA-256 digests of files, byte arrays and streams, each written as 64 lowercase hex
 * characters, and checks a file against an expected digest. File hashing opens with read-write
 * sharing and retries on IO and access errors, so a file another process still holds can be hashed
 * once it becomes readable. HashUtility forwards the stream overload under another name.
 */
using System.Security.Cryptography;

namespace vBot.Update.Core.Services;

public static class HashService
{
    public static string ComputeFileHash(string filePath)
    {
        // Up to ten attempts; the exception filters let an IOException or
        // UnauthorizedAccessException from the tenth attempt propagate to the caller.
        for (int attempt = 1; attempt <= 10; attempt++)
        {
            try
            {
                using var sha256 = SHA256.Create();
                // FileShare.ReadWrite lets the open succeed while another process still has the
                // file open for writing.
                using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var hash = sha256.ComputeHash(stream);
                // BitConverter gives dash-separated uppercase pairs; removing the dashes and
                // lowering yields the compact lowercase form.
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
            catch (IOException) when (attempt < 10)
            {
                // Waits grow linearly: 200 ms after the first failure, 1000 ms after the ninth,
                // about 5.4 s across nine IO failures; access errors wait 100 ms longer each time.
                Thread.Sleep(100 + attempt * 100);
            }
            catch (UnauthorizedAccessException) when (attempt < 10)
            {
                Thread.Sleep(200 + attempt * 100);
            }
        }

        using var finalSha = SHA256.Create();
        using var finalStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var finalHash = finalSha.ComputeHash(finalStream);
        return BitConverter.ToString(finalHash).Replace("-", "").ToLowerInvariant();
    }

    public static string ComputeHash(byte[] data)
    {
        using var sha256 = SHA256.Create();
        var hash = sha256.ComputeHash(data);
        return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }

    public static string ComputeHash(Stream stream)
    {
        using var sha256 = SHA256.Create();
        return BitConverter.ToString(sha256.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
    }

    public static bool VerifyFileHash(string filePath, string expectedHash)
    {
        // A missing file returns false instead of letting the hash call throw.
        if (!File.Exists(filePath)) return false;
        var actualHash = ComputeFileHash(filePath);
        // Case is ignored so an uppercase expected hash still matches the lowercase output.
        return string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase);
    }

    public static (string hash, long size, DateTime modified) GetFileInfo(string filePath)
    {
        var fileInfo = new FileInfo(filePath);
        var hash = ComputeFileHash(filePath);
        return (hash, fileInfo.Length, fileInfo.LastWriteTimeUtc);
    }
}

/// <summary>The core's UpdateManager hashes through this name.</summary>
public static class HashUtility
{
    public static string GetSHA256Hash(Stream stream) => HashService.ComputeHash(stream);
}
