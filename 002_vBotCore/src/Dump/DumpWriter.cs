/*
 * Buffers debug log lines and crash reports in a concurrent queue and appends them, encrypted, to
 * a per-day dump file in a Logs directory. Write forwards every message to Log but queues only
 * Debug ones, while WriteFatal queues an exception report at any time. The first queued entry
 * starts a timer that calls Flush every ten seconds; Flush can also be called directly, and
 * Shutdown stops the timer before one last drain. Each drain is written as one length-prefixed
 * encrypted block, and a new file begins with the magic bytes. Errors while writing are swallowed,
 * so entries already drained by a failed flush are not written.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Timer = System.Threading.Timer;

namespace vBot.Core.Dump;

public static class DumpWriter
{
    private const int FlushIntervalMs = 10_000;
    private const int RetentionDays = 14;
    /// <summary>
    /// 10 * 1024 * 1024 = 10,485,760 bytes; a file is rotated only once it is already larger than
    /// this, so one flush can take it past the limit.
    /// </summary>
    private const long MaxDumpFileBytes = 10 * 1024 * 1024;

    private static readonly ConcurrentQueue<string> _pending = new();
    private static Timer? _flushTimer;
    private static readonly object _initLock = new();
    private static readonly object _fileLock = new();
    /// <summary>
    /// Volatile so that the check outside the lock in EnsureInitialized sees the value set inside
    /// it.
    /// </summary>
    private static volatile bool _initialized;
    /// <summary>
    /// Set only after a Logs directory was created; while null, every flush tries to resolve it
    /// again.
    /// </summary>
    private static string? _dumpDirectory;

    public static void Write(LogLevel level, string message)
    {
        Log.Write(level, message);

        if (level != LogLevel.Debug)
            return;

        var entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}] [{level}] {message}";
        _pending.Enqueue(entry);
        // The timer starts on the first queued entry, so nothing runs before then.
        EnsureInitialized();
    }

    public static void WriteImmediate(LogLevel level, string message)
    {
        if (level != LogLevel.Debug)
            return;

        // Write logs and queues the entry, then Flush writes the whole queue at once, including
        // entries queued earlier.
        Write(level, message);
        Flush();
    }

    public static void WriteFatal(Exception exception)
    {
        var sb = new StringBuilder();
        sb.AppendLine($"[FATAL CRASH] {DateTime.Now:yyyy-MM-dd HH:mm:ss.fff}\nException: {exception.GetType().FullName}\nMessage: {exception.Message}");
        sb.AppendLine(exception.ToString());
        sb.AppendLine(new string('=', 40));

        // Queued without a level check and written at the next flush or at Shutdown.
        _pending.Enqueue(sb.ToString());
        EnsureInitialized();
    }

    public static void Shutdown()
    {
        // _initialized stays true, so writes after Shutdown are queued but no timer restarts; they
        // are written only by an explicit Flush.
        _flushTimer?.Change(Timeout.Infinite, Timeout.Infinite);
        _flushTimer?.Dispose();
        _flushTimer = null;
        Flush();
    }

    public static void Flush()
    {
        if (_pending.IsEmpty)
            return;

        var sb = new StringBuilder();
        while (_pending.TryDequeue(out var entry))
        {
            sb.AppendLine(entry);
        }

        // Another thread may have emptied the queue between the IsEmpty check and this loop.
        if (sb.Length == 0)
            return;

        try
        {
            var dir = GetDumpDirectory();
            if (dir is null)
                return;

            // The whole batch is encrypted as one block, so a reader must decrypt each block
            // separately.
            byte[] encryptedBlock = DumpCrypto.EncryptBlock(Encoding.UTF8.GetBytes(sb.ToString()));

            var fileName = $"debug-{DateTime.Now:yyyy-MM-dd}.dump";
            var filePath = Path.Combine(dir, fileName);

            lock (_fileLock)
            {
                // Checked before opening, because OpenOrCreate would create the file.
                bool isNew = !File.Exists(filePath);
                using var fs = new FileStream(
                    filePath,
                    FileMode.OpenOrCreate,
                    FileAccess.Write,
                    FileShare.Read);

                // The stream is closed before the rename, then a fresh file is created with the
                // header.
                if (!isNew && fs.Length > MaxDumpFileBytes)
                {
                    fs.Close();
                    RotateDumpFile(filePath);

                    using var newFs = new FileStream(
                        filePath,
                        FileMode.Create,
                        FileAccess.Write,
                        FileShare.Read);

                    WriteHeaderAndBlock(newFs, encryptedBlock);
                    return;
                }

                // An existing file of length zero also gets the header.
                if (isNew || fs.Length == 0)
                {
                    WriteHeaderAndBlock(fs, encryptedBlock);
                }
                else
                {
                    // OpenOrCreate starts at position 0; without this seek the block would
                    // overwrite the start of the file.
                    fs.Seek(0, SeekOrigin.End);
                    WriteBlock(fs, encryptedBlock);
                }
            }
        }
        catch
        {
        }
    }

    public static void CleanupOldDumps()
    {
        try
        {
            var directory = GetDumpDirectory();
            if (directory is null || !Directory.Exists(directory))
                return;

            // Files last written more than 14 days ago in UTC are deleted; a failure on one file
            // does not stop the others.
            var cutoff = DateTime.UtcNow.AddDays(-RetentionDays);
            foreach (var file in Directory.GetFiles(directory, "*.dump", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(file) < cutoff)
                    {
                        File.Delete(file);
                    }
                }
                catch
                {
                }
            }
        }
        catch
        {
        }
    }

    private static void EnsureInitialized()
    {
        if (_initialized)
            return;

        lock (_initLock)
        {
            if (_initialized)
                return;

            // The callback runs on a pool thread, first after 10 seconds and then every 10
            // seconds.
            _flushTimer = new Timer(_ => Flush(), null, FlushIntervalMs, FlushIntervalMs);
            _initialized = true;
        }
    }

    private static string? GetDumpDirectory()
    {
        if (_dumpDirectory is not null)
            return _dumpDirectory;

        // The first candidate under which a Logs directory can be created is used.
        var candidates = new[]
        {
            // Under mono the main module is the runtime itself, not the program.
            Type.GetType("Mono.Runtime") != null ? null : Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName ?? string.Empty),
            AppDomain.CurrentDomain.BaseDirectory,
            Assembly.GetExecutingAssembly().Location,
        };

        // Null or empty candidates and duplicates differing only in case are skipped.
        foreach (var basePath in candidates.Where(p => !string.IsNullOrEmpty(p)).Distinct(StringComparer.OrdinalIgnoreCase))
        {
            try
            {
                var dir = Path.Combine(basePath!, "Logs");
                Directory.CreateDirectory(dir);
                _dumpDirectory = dir;
                return dir;
            }
            catch
            {
            }
        }

        return null;
    }

    private static void WriteHeaderAndBlock(FileStream fs, byte[] encryptedBlock)
    {
        fs.Write(DumpCrypto.MAGIC_BYTES, 0, 4);
        WriteBlock(fs, encryptedBlock);
    }

    private static void WriteBlock(FileStream fs, byte[] encryptedBlock)
    {
        // The 4-byte length is in the machine's byte order, as BitConverter gives it.
        var lenBytes = BitConverter.GetBytes((uint)encryptedBlock.Length);
        fs.Write(lenBytes, 0, 4);
        fs.Write(encryptedBlock, 0, encryptedBlock.Length);
        fs.Flush();
    }

    private static void RotateDumpFile(string filePath)
    {
        try
        {
            string? directory = Path.GetDirectoryName(filePath);
            if (directory is null)
                directory = string.Empty;

            var nameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
            // A rotation at 14:30:05 UTC turns debug-X.dump into debug-X-143005.dump.
            var destFileName = $"{nameWithoutExt}-{DateTime.UtcNow:HHmmss}.dump";
            var destPath = Path.Combine(directory, destFileName);

            File.Move(filePath, destPath);
        }
        catch
        {
            // If the rename fails, the file is deleted, losing its contents; if deleting fails as
            // well, FileMode.Create in Flush still truncates it.
            try
            {
                File.Delete(filePath);
            }
            catch
            {
            }
        }
    }
}
