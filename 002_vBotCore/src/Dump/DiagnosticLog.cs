/*
 * Buffers timestamped log lines in memory and appends them in batches to a dated file in a logs
 * folder. Write formats and queues each entry, and on first use starts a timer that calls Flush
 * every two seconds. Flush drains the queue into one string, then appends it under a file lock,
 * first renaming the file if it has grown too large. The enabled flag and the log folder are each
 * resolved once and cached. Shutdown stops the timer and does a final flush, and every file error
 * is swallowed.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Timer = System.Threading.Timer;

namespace vBot.Core.Dump
{
    public static class DiagnosticLog
    {
        /// <summary>
        /// Shared by callers of Write and by Flush on the timer thread; the concurrent queue lets
        /// Write enqueue without taking a lock.
        /// </summary>
        private static readonly ConcurrentQueue<string> _pending = new ConcurrentQueue<string>();
        private static Timer? _flushTimer;
        private static readonly object _initLock = new object();
        private static readonly object _fileLock = new object();
        /// <summary>
        /// Volatile so that the unlocked read in EnsureInitialized sees the value set under
        /// _initLock.
        /// </summary>
        private static volatile bool _initialized;
        private static string? _logDirectory;
        private static bool? _enabled;

        private const int FlushIntervalMs = 2000;
        private const int RetentionDays = 7;
        private const long MaxLogFileBytes = 20 * 1024 * 1024; // 20 MB
        /// <summary>
        /// Once this many lines are waiting, Write drops new entries instead of blocking.
        /// </summary>
        private const int MaxPendingEntries = 50000;

        /// <summary>
        /// The ??= caches the first value read from App.DiagnosticLog, so later changes to that
        /// setting do not take effect.
        /// </summary>
        public static bool Enabled => _enabled ??= App.DiagnosticLog;

        public static void Write(LogLevel level, string message)
        {
            Write(level, message, LogCategory.General);
        }

        public static void Write(LogLevel level, string message, LogCategory category)
        {
            if (!Enabled) return;
            if (_pending.Count >= MaxPendingEntries) return;
            
            // The timestamp is taken here in local time, so a line keeps the time it was logged
            // even though it reaches disk up to two seconds later.
            _pending.Enqueue($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{level}] [{category}] {message}");
            // The timer is created only after an entry has been queued, so no timer ever exists
            // while logging is disabled.
            EnsureInitialized();
        }

        public static void Shutdown()
        {
            // Stops further ticks before disposing, so the Flush below writes whatever is still
            // queued.
            _flushTimer?.Change(Timeout.Infinite, Timeout.Infinite);
            _flushTimer?.Dispose();
            _flushTimer = null;
            Flush();
        }

        public static void Flush()
        {
            if (_pending.IsEmpty) return;

            var sb = new StringBuilder();
            // Drains until the queue is empty, which includes lines enqueued during the loop, so
            // one batch can hold more than was queued when Flush began.
            while (_pending.TryDequeue(out var line))
            {
                sb.AppendLine(line);
            }

            // A concurrent Flush can empty the queue between the IsEmpty check and the loop,
            // leaving nothing to write.
            if (sb.Length == 0) return;

            try
            {
                string? dir = GetLogDirectory();
                // When no folder can be created, the lines already dequeued are discarded.
                if (dir == null) return;

                // The date comes from the flush time, so a batch flushed just after midnight goes
                // to the new day's file even if its lines were written earlier.
                var filePath = Path.Combine(dir, $"diagnostic-{DateTime.Now:yyyyMMdd}.log");

                // Keeps the timer flush and the shutdown flush from rotating or appending at the
                // same time.
                lock (_fileLock)
                {
                    RotateIfNeeded(filePath);
                    File.AppendAllText(filePath, sb.ToString(), Encoding.UTF8);
                }
            }
            catch { /* never crash the bot */ }
        }

        public static void CleanupOldLogs()
        {
            try
            {
                string? dir = GetLogDirectory();
                if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir)) return;

                var cutoff = DateTime.UtcNow.AddDays(-RetentionDays);
                // The pattern also matches rotated names such as diagnostic-yyyyMMdd_HHmmss.log,
                // so those files age out as well.
                foreach (var file in Directory.EnumerateFiles(dir, "diagnostic-*.log", SearchOption.TopDirectoryOnly))
                {
                    // A separate try for each file lets one locked or undeletable file be skipped
                    // without stopping the rest.
                    try
                    {
                        if (File.GetLastWriteTimeUtc(file) < cutoff)
                            File.Delete(file);
                    }
                    catch { }
                }
            }
            catch { }
        }

        private static void EnsureInitialized()
        {
            if (_initialized) return;

            lock (_initLock)
            {
                // Checked again under the lock so that two first writers cannot both create a
                // timer.
                if (_initialized) return;

                _flushTimer = new Timer(_ => Flush(), null, FlushIntervalMs, FlushIntervalMs);
                _initialized = true;
            }
        }

        private static string? GetLogDirectory()
        {
            // Only a successful search is cached, so a search that fails is retried on every
            // flush.
            if (_logDirectory != null) return _logDirectory;

            var candidates = new[]
            {
                AppDomain.CurrentDomain.BaseDirectory,
                Environment.CurrentDirectory,
                AppContext.BaseDirectory ?? string.Empty
            };

            // Tries the app base directory, then the working directory, then
            // AppContext.BaseDirectory, skipping empty entries and paths that differ only in case.
            foreach (var candidate in candidates.Where(d => !string.IsNullOrEmpty(d)).Distinct(StringComparer.OrdinalIgnoreCase))
            {
                try
                {
                    var dir = Path.Combine(candidate, "logs");
                    Directory.CreateDirectory(dir);
                    _logDirectory = dir;
                    return dir;
                }
                catch { }
            }

            return null;
        }

        private static void RotateIfNeeded(string filePath)
        {
            try
            {
                if (!File.Exists(filePath)) return;
                var info = new FileInfo(filePath);
                // A rotation happens only after the file is already over the limit, so the file
                // can exceed 20 MB by the size of one batch.
                if (info.Length <= MaxLogFileBytes) return;

                var directory = info.DirectoryName ?? string.Empty;
                var name = Path.GetFileNameWithoutExtension(info.Name);
                var ext = info.Extension;
                // For example, diagnostic-yyyyMMdd.log is renamed to
                // diagnostic-yyyyMMdd_HHmmss.log using the current time, and the following append
                // starts a new file under the original name.
                var rotated = Path.Combine(directory, $"{name}_{DateTime.Now:HHmmss}{ext}");
                File.Move(filePath, rotated);
            }
            catch { }
        }
    }
}
