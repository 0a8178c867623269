/*
 * Routes the program's log calls by level and category. Every non-Error message goes to the bot
 * event feed. Debug and Information lines are throttled by a hash of their text before being
 * raised as a script event, Errors go only to FatalLogger.Write, and Fatal exceptions are appended
 * to a size-rotated file in the first of several folders that accepts the write. LogFilterState
 * holds one volatile toggle per filterable category, persisted through GlobalConfig keys of the
 * form Log.<Category>; until LoadFromConfig runs, the toggles hold their initializer values, which
 * match Defaults. The two dedupe caches are static dictionaries shared by all callers and wiped
 * when they grow past 512 keys or when ClearDedupCaches is called.
 */
using System.IO;
using System.Diagnostics;
using System.Collections.Concurrent;
using vBot.Core.Theming;

namespace vBot.Core;

/// <summary>
/// AppendWithFallbacks routes by level: Error skips the event feed and goes to the fatal logger,
/// Debug needs the CustomScript toggle and a 250 ms dedupe, and Information passes the configurable
/// notify dedupe. Every other level is raised with no dedupe.
/// </summary>
public enum LogLevel
{
    Information,
    Debug,
    Error,
    Warning,
    Status,
    Info,
    Trace,
}

/// <summary>
/// Only the seventeen categories listed in LogFilterState.Defaults have a toggle; IsEnabled reports
/// every other category, General included, as enabled, and Set ignores them.
/// </summary>
public enum LogCategory
{
    General,

    // Operational / diagnostics
    System,
    Login,
    Status,

    // Gameplay events
    Combat,
    Skills,
    Loot,
    Inventory,
    Quests,
    Trade,
    Party,
    Alchemy,
    Chat,
    Script,
    Attack,

    // Currency/XP (dedicated toggles)
    Gold,
    Exp,
    CustomScript,
    Config,
    AppStart,
    Performance,
    Component,
    FileSystem,
    Auth,
    BotInstance,

    // The log view's categories (021), told from a line's text
    Cavebot,
    Targeting,
    Looting,
    Healing,
    Spells,
    Depositing,
    Trading,
    Alarms,
    Scripts,
    Refill,
    Connection,

    // Named by other parts
    INFO,
    Information,
    TargetBot,
    Botting,
    Quest,
    Resupply,
    Scripting,
}

/// <summary>
/// Per-category enable/disable state for log filtering
/// </summary>
public static class LogFilterState
{
    // System/operational categories - OFF by default
    public static volatile bool System = false;
    public static volatile bool Login = false;
    public static volatile bool Status = false;
    
    // Gameplay events - OFF by default
    public static volatile bool Combat = false;
    public static volatile bool Skills = false;
    public static volatile bool Loot = false;
    public static volatile bool Inventory = false;
    public static volatile bool Quests = false;
    public static volatile bool Trade = false;
    public static volatile bool Party = false;
    public static volatile bool Alchemy = false;
    public static volatile bool Chat = false;
    public static volatile bool Script = false;
    public static volatile bool Attack = false;
    
    // XP/Gold - ON by default
    public static volatile bool Gold = true;
    public static volatile bool Exp = true;
    
    // CustomScript - OFF
    public static volatile bool CustomScript = false;

    /// <summary>
    /// LoadFromConfig, SaveToConfig, ResetToDefaults, EnableAll and DisableAll iterate only this
    /// list, so a toggle missing here is never loaded or saved. The values match the field
    /// initializers, so a reset restores the start-up state.
    /// </summary>
    public static readonly Dictionary<LogCategory, bool> Defaults = new()
    {
        {LogCategory.System, false},
        {LogCategory.Login, false},
        {LogCategory.Status, false},
        {LogCategory.Combat, false},
        {LogCategory.Skills, false},
        {LogCategory.Loot, false},
        {LogCategory.Inventory, false},
        {LogCategory.Quests, false},
        {LogCategory.Trade, false},
        {LogCategory.Party, false},
        {LogCategory.Alchemy, false},
        {LogCategory.Chat, false},
        {LogCategory.Script, false},
        {LogCategory.Attack, false},
        {LogCategory.Gold, true},  // XP/Gold ON by default
        {LogCategory.Exp, true},
        {LogCategory.CustomScript, false},
    };

    /// <summary>
    /// Unlisted categories fall through to true, so a message tagged General, Cavebot or any other
    /// untoggled category is never hidden by this check.
    /// </summary>
    public static bool IsEnabled(LogCategory category) => category switch
    {
        LogCategory.System => System,
        LogCategory.Login => Login,
        LogCategory.Status => Status,
        LogCategory.Combat => Combat,
        LogCategory.Skills => Skills,
        LogCategory.Loot => Loot,
        LogCategory.Inventory => Inventory,
        LogCategory.Quests => Quests,
        LogCategory.Trade => Trade,
        LogCategory.Party => Party,
        LogCategory.Alchemy => Alchemy,
        LogCategory.Chat => Chat,
        LogCategory.Script => Script,
        LogCategory.Attack => Attack,
        LogCategory.Gold => Gold,
        LogCategory.Exp => Exp,
        LogCategory.CustomScript => CustomScript,
        _ => true,
    };

    /// <summary>
    /// A category with no toggle matches no case and is silently ignored.
    /// </summary>
    public static void Set(LogCategory category, bool enabled)
    {
        switch (category)
        {
            case LogCategory.System: System = enabled; break;
            case LogCategory.Login: Login = enabled; break;
            case LogCategory.Status: Status = enabled; break;
            case LogCategory.Combat: Combat = enabled; break;
            case LogCategory.Skills: Skills = enabled; break;
            case LogCategory.Loot: Loot = enabled; break;
            case LogCategory.Inventory: Inventory = enabled; break;
            case LogCategory.Quests: Quests = enabled; break;
            case LogCategory.Trade: Trade = enabled; break;
            case LogCategory.Party: Party = enabled; break;
            case LogCategory.Alchemy: Alchemy = enabled; break;
            case LogCategory.Chat: Chat = enabled; break;
            case LogCategory.Script: Script = enabled; break;
            case LogCategory.Attack: Attack = enabled; break;
            case LogCategory.Gold: Gold = enabled; break;
            case LogCategory.Exp: Exp = enabled; break;
            case LogCategory.CustomScript: CustomScript = enabled; break;
        }
    }

    public static void LoadFromConfig()
    {
        // Each value is read under Log.<Category>, for example Log.Gold, falling back to its entry
        // in Defaults when the key is absent.
        foreach (var kvp in Defaults)
        {
            Set(kvp.Key, GlobalConfig.Get($"Log.{kvp.Key}", kvp.Value));
        }
        
        // The flag defaults to true, so a fresh config skips the block. Only an explicitly stored
        // false switches Combat, Skills, Loot and Inventory off and then records true, so this
        // runs once; the four toggles change in memory and reach the config on the next
        // SaveToConfig.
        bool migrated = GlobalConfig.Get("Migration.SplitSkillsLootInventory", true);
        if (!migrated)
        {
            Combat = false;
            Skills = false;
            Loot = false;
            Inventory = false;
            GlobalConfig.Set("Migration.SplitSkillsLootInventory", true);
        }
    }

    public static void SaveToConfig()
    {
        foreach (var kvp in Defaults)
        {
            // Saves the live field values, as IsEnabled reports them, for each category in
            // Defaults.
            GlobalConfig.Set($"Log.{kvp.Key}", IsEnabled(kvp.Key));
        }
    }

    public static void ResetToDefaults()
    {
        foreach (var kvp in Defaults)
        {
            Set(kvp.Key, kvp.Value);
        }
        // ResetToDefaults, EnableAll and DisableAll persist immediately, unlike Set.
        SaveToConfig();
    }

    public static void EnableAll()
    {
        foreach (var kvp in Defaults)
        {
            Set(kvp.Key, true);
        }
        SaveToConfig();
    }

    public static void DisableAll()
    {
        foreach (var kvp in Defaults)
        {
            Set(kvp.Key, false);
        }
        SaveToConfig();
    }
}

public static partial class Log
{
    /// <summary>
    /// CleanupOldLogs deletes log files whose last write is older than this many days.
    /// </summary>
    private const int LogRetentionDays = 7;
    /// <summary>
    /// 5 MiB is 5,242,880 bytes; a file is rotated only when it is strictly larger.
    /// </summary>
    private const long MaxLogFileBytes = 5 * 1024 * 1024;
    /// <summary>
    /// RotateIfNeeded keeps this many of the newest files matching baseName.*ext and deletes the
    /// rest.
    /// </summary>
    private const int MaxRotatedFilesPerBase = 5;

    private const bool DebugUiLoggingEnabled = false;
    /// <summary>
    /// A Debug line whose hash was last accepted less than 250 ms ago is dropped.
    /// </summary>
    private const int DebugDuplicateMinIntervalMs = 250;
    /// <summary>
    /// Once either cache holds more keys than its limit, it is cleared entirely rather than
    /// trimmed.
    /// </summary>
    private const int DebugDuplicateMaxKeys = 512;

    /// <summary>
    /// Used when Log.NotifyDedupeMs is absent from the config; a stored value of 0 or less turns
    /// notify dedupe off.
    /// </summary>
    private const int NotifyDuplicateDefaultIntervalMs = 750;
    private const int NotifyDuplicateMaxKeys = 512;

    /// <summary>
    /// Both properties read the CustomScript filter toggle; while it is off, Debug lines are never
    /// raised as script events.
    /// </summary>
    public static bool VerboseFileLogsEnabled => LogFilterState.CustomScript;

    public static bool FileLogsEnabled => LogFilterState.CustomScript;

    /// <summary>
    /// Maps a message's hash to the tick of its last accepted copy; ConcurrentDictionary lets log
    /// calls from several threads share it.
    /// </summary>
    private static readonly ConcurrentDictionary<int, int> _debugLastSeenAt = new();
    private static readonly ConcurrentDictionary<int, int> _notifyLastSeenAt = new();

    /// <summary>
    /// string.Format throws FormatException when placeholders and args don't match, and it does so
    /// before anything is logged.
    /// </summary>
    public static void AppendFormat(LogLevel logLevel, string format, params object[] args)
    {
        Append(logLevel, string.Format(format, args));
    }

    public static void Append(LogLevel logLevel, string message)
    {
        AppendWithFallbacks(logLevel, message);
    }

    public static void AppendWithFallbacks(LogLevel logLevel, string message)
    {
        AppendWithFallbacks(logLevel, message, LogCategory.General);
    }

    public static void AppendWithFallbacks(LogLevel logLevel, string message, LogCategory category)
    {
        // Every level but Error reaches the event feed first, so a Debug or Information line shows
        // there even when it is suppressed below.
        if (logLevel != LogLevel.Error)
            EventFeed.BotEventFeed.AddLog(logLevel, message, category);

        if (logLevel == LogLevel.Debug)
        {
            // Respect Debug enabled flag and dedupe repeated lines.
            if (!VerboseFileLogsEnabled || ShouldSuppressDebug(message))
                return;

            // The payload is message, level and category, the same as on the final path.
            ScriptEventRaiser.Raise(StringTable.Get(36453), new object[] { message, logLevel, category });
            return;
        }

        // Error: handed to the fatal logger only.
        if (logLevel == LogLevel.Error)
        {
            FatalLogger.Write(logLevel, message);
            return;
        }

        // Notify and Warn both arrive here as Information, so repeated warnings and notifications
        // share one cache; Warning, Status, Trace and the remaining levels skip dedupe.
        if (logLevel == LogLevel.Information && ShouldSuppressNotify(message))
            return;

        ScriptEventRaiser.Raise(StringTable.Get(36453), new object[] { message, logLevel, category });
    }

    public static bool IsDebugEnabled()
    {
        // Returns the DebugUiLoggingEnabled constant, which is false.
        return DebugUiLoggingEnabled;
    }

    public static void SetDebugEnabled(bool value)
    {
    }

    private static bool ShouldSuppressDebug(string message)
    {
        // Example: a line accepted at tick 1000 and repeated at 1200 gives a gap of 200 < 250 and
        // is dropped; repeated at 1300, the gap is 300, so it passes and the stored tick becomes
        // 1300.
        int now = Other.TickCount;
        int key = ComputeDedupKey(message);

        // unchecked keeps the gap correct across a wrap of the tick value. With last =
        // int.MaxValue - 100 and now = int.MinValue + 100, the difference wraps to 201.
        if (_debugLastSeenAt.TryGetValue(key, out int last) && unchecked(now - last) < DebugDuplicateMinIntervalMs)
            return true;

        // Only accepted lines refresh the timestamp. A line repeated every 100 ms therefore passes
        // once every 300 ms instead of being muted indefinitely.
        _debugLastSeenAt[key] = now;

        // Best-effort cleanup.
        if (_debugLastSeenAt.Count > DebugDuplicateMaxKeys)
            _debugLastSeenAt.Clear();

        return false;
    }

    private static bool ShouldSuppressNotify(string message)
    {
        // Optional throttle for Notify/NotifyLang; a non-positive interval disables dedupe.
        int interval = GlobalConfig.Get("Log.NotifyDedupeMs", NotifyDuplicateDefaultIntervalMs);
        if (interval <= 0)
            return false;

        int now = Other.TickCount;
        int key = ComputeDedupKey(message);

        if (_notifyLastSeenAt.TryGetValue(key, out int last) && unchecked(now - last) < interval)
            return true;

        _notifyLastSeenAt[key] = now;

        if (_notifyLastSeenAt.Count > NotifyDuplicateMaxKeys)
            _notifyLastSeenAt.Clear();

        return false;
    }

    /// <summary>
    /// Empties both caches, so the next occurrence of any message passes.
    /// </summary>
    public static void ClearDedupCaches()
    {
        _debugLastSeenAt.Clear();
        _notifyLastSeenAt.Clear();
    }

    public static void CleanupOldLogs()
    {
        try
        {
            // Candidate roots are the app base directory, the ExecutablePathProvider path and the
            // profile config directory. Blank entries are dropped and case-insensitive duplicates
            // collapsed, so no folder is swept twice.
            var executableDir = AppDomain.CurrentDomain.BaseDirectory;

            string roaminggDir = vBotData.ProfileConfigDir ?? string.Empty;
            var dirs = new[] { executableDir, ExecutablePathProvider.Get(), roaminggDir }
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Distinct(StringComparer.OrdinalIgnoreCase);

            // Files last written more than seven days before now, compared in UTC, are deleted.
            DateTime cutoffUtc = DateTime.UtcNow.AddDays(-LogRetentionDays);

            foreach (var dir in dirs)
            {
                // The same string-table subfolder name is appended to each root.
                TryCleanupDirectory(Path.Combine(dir, StringTable.Get(35147)), cutoffUtc);
            }
        }
        catch
        {
        }

        // Also cleanup old crash dumps
        CleanupOldDumps();
    }

    private static void TryCleanupDirectory(string dir, DateTime cutoffUtc)
    {
        try
        {
            if (!Directory.Exists(dir))
                return;

            // Only .txt and .log files directly in the folder are considered. Each delete has its
            // own catch, so one locked file doesn't stop the rest.
            foreach (var file in Directory.EnumerateFiles(dir, "*.txt", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(file) < cutoffUtc)
                        File.Delete(file);
                }
                catch
                {
                }
            }

            foreach (var file in Directory.EnumerateFiles(dir, "*.log", SearchOption.TopDirectoryOnly))
            {
                try
                {
                    if (File.GetLastWriteTimeUtc(file) < cutoffUtc)
                        File.Delete(file);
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

    /// <summary>
    /// Called before each append to the fatal log. It renames an oversized file to
    /// baseName.yyyy-MM-dd-HH-mm-ss-fff.ext in local time so the next write starts a new file, then
    /// prunes old siblings. Every failure is swallowed, and the caller goes on writing.
    /// </summary>
    private static void RotateIfNeeded(string logFilePath)
    {
        try
        {
            if (!File.Exists(logFilePath))
                return;

            var fi = new FileInfo(logFilePath);
            if (fi.Length <= MaxLogFileBytes)
                return;

            var dir = fi.DirectoryName ?? string.Empty;
            var baseName = Path.GetFileNameWithoutExtension(fi.Name);
            var ext = fi.Extension;
            var rotatedFileName = $"{baseName}.{DateTime.Now:yyyy-MM-dd-HH-mm-ss-fff}{ext}";

            // Move the current file onto a new timestamped name.
            var rotatedPath = Path.Combine(dir, rotatedFileName);
            try
            {
                // If the move fails, the pruning below still runs and the caller appends to the
                // oversized file.
                File.Move(logFilePath, rotatedPath);
            }
            catch
            {
            }

            // Cap the number of rotated siblings; oldest by LastWriteTime are deleted first.
            try
            {
                var pattern = $"{baseName}.*{ext}";
                // Sorting newest first means indexes 0 to 4 survive; with eight matches, indexes
                // 5, 6 and 7 are deleted.
                var all = Directory.EnumerateFiles(dir, pattern, SearchOption.TopDirectoryOnly)
                    .Select(p => new FileInfo(p))
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .ToList();

                for (int i = MaxRotatedFilesPerBase; i < all.Count; i++)
                {
                    try { all[i].Delete(); } catch { /* one lock can't starve the rest */ }
                }
            }
            catch
            {
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Tries each root in order and stops at the first that accepts the write. If every root
    /// throws, the exception goes to the event feed's system log instead, and if that also throws,
    /// nothing records it.
    /// </summary>
    private static void WriteFatalExceptionToFile(Exception exception)
    {
        var executableDir = AppDomain.CurrentDomain.BaseDirectory;

        string roaminggDir = vBotData.ProfileConfigDir ?? string.Empty;
        var dirs = new[] { executableDir, ExecutablePathProvider.Get(), roaminggDir }
            .Where(d => !string.IsNullOrWhiteSpace(d))
            .Distinct(StringComparer.OrdinalIgnoreCase);

        foreach (var dir in dirs)
        {
            try
            {
                // The file sits in a string-table-named subfolder of the root, created if missing.
                var fatalError = Path.Combine(dir, StringTable.Get(37529), "vbot_fatal.log");
                var logDir = Path.GetDirectoryName(fatalError);
                if (!string.IsNullOrEmpty(logDir) && !Directory.Exists(logDir))
                    Directory.CreateDirectory(logDir);

                RotateIfNeeded(fatalError);

                using (var sw = new StreamWriter(fatalError, append: true))
                {
                    // Each entry is a header with local timestamp, exception type and message,
                    // then Exception.ToString with stack trace and inner exceptions, then an
                    // 80-dash separator.
                    sw.WriteLine($"{StringTable.Get(40315)}{DateTime.Now.ToString(StringTable.Get(40435))}{StringTable.Get(40399)}{exception.GetType().FullName}{StringTable.Get(40394)}{exception.Message}");
                    sw.WriteLine(exception.ToString());
                    sw.WriteLine(new string('-', 80));
                }

                // Returning here writes the entry once rather than into every root.
                return;
            }
            catch
            {
            }
        }

        try
        {
            EventFeed.BotEventFeed.AddSystemLog($"{StringTable.Get(40393)}{DateTime.Now.ToString(StringTable.Get(40435))}{StringTable.Get(40399)}{exception}");
        }
        catch
        {
        }
    }

    #region Shutdown Memory Dump

    /// <summary>
    /// Writes the shutdown dumps.
    /// </summary>
    public static void ShutdownDump()
    {
        CrossDll.ShutdownDumper.WriteShutdownDump();
        ProtocolDumper.ShutdownDump.WriteShutdownDump();
    }


    /// <summary>
    /// Cleans up old shutdown dump files.
    /// </summary>
    public static void CleanupOldDumps()
    {
        CrossDll.ShutdownDumper.CleanupOldDumps();
    }
    #endregion

    #region Notifications (Display Only)

    /// <summary>
    /// Notify - Message visible in UI
    /// </summary>
    public static void Notify(object obj)
    {
        // A null obj throws NullReferenceException here, because the ?? only covers a ToString
        // that returns null. The line then goes through the notify dedupe.
        AppendWithFallbacks(LogLevel.Information, obj.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Notify with LogCategory
    /// </summary>
    public static void Notify(LogCategory category, object obj)
    {
        AppendWithFallbacks(LogLevel.Information, obj.ToString() ?? string.Empty, category);
    }

    /// <summary>
    /// Notify with Language key
    /// </summary>
    public static void NotifyLang(string key, params object[] args)
    {
        // Without a category, the line is tagged General, which no filter toggle can hide.
        AppendWithFallbacks(LogLevel.Information, Language.GetString(key, args));
    }

    /// <summary>
    /// Notify with Language key and LogCategory
    /// </summary>
    public static void NotifyLang(LogCategory category, string key, params object[] args)
    {
        AppendWithFallbacks(LogLevel.Information, Language.GetString(key, args), category);
    }
    #endregion

    #region Logging (UI + File)

    /// <summary>
    /// Debug level
    /// </summary>
    public static void Debug(object obj)
    {
        // Always shown in the event feed, but raised as a script event only while the CustomScript
        // toggle is on and the line isn't a recent duplicate.
        AppendWithFallbacks(LogLevel.Debug, obj.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Debug level with LogCategory
    /// </summary>
    public static void Debug(LogCategory category, object obj)
    {
        AppendWithFallbacks(LogLevel.Debug, obj.ToString() ?? string.Empty, category);
    }

    /// <summary>
    /// Warning - logged at information level
    /// </summary>
    public static void Warn(object obj)
    {
        // Warn logs at Information rather than Warning, so it shares Notify's dedupe cache.
        AppendWithFallbacks(LogLevel.Information, obj.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Warning with LogCategory
    /// </summary>
    public static void Warn(LogCategory category, object obj)
    {
        AppendWithFallbacks(LogLevel.Information, obj.ToString() ?? string.Empty, category);
    }

    /// <summary>
    /// Warning with Language key
    /// </summary>
    public static void WarnLang(string key, params object[] args)
    {
        AppendWithFallbacks(LogLevel.Information, Language.GetString(key, args));
    }

    /// <summary>
    /// Warning with Language key and LogCategory
    /// </summary>
    public static void WarnLang(LogCategory category, string key, params object[] args)
    {
        AppendWithFallbacks(LogLevel.Information, Language.GetString(key, args), category);
    }

    /// <summary>
    /// Error level
    /// </summary>
    public static void Error(object obj)
    {
        // Errors bypass the event feed and go only to FatalLogger.Write; Fatal, by contrast,
        // writes the exception to the rotated file.
        AppendWithFallbacks(LogLevel.Error, obj.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Status - raises the status event
    /// </summary>
    public static void Status(object obj)
    {
        // Status messages skip the event feed, the filters and dedupe entirely.
        ScriptEventRaiser.Raise(StringTable.Get(40069), new object[] { obj.ToString() ?? string.Empty });
    }

    /// <summary>
    /// Status with Language key
    /// </summary>
    public static void StatusLang(string key, params object[] args)
    {
        ScriptEventRaiser.Raise(StringTable.Get(40167), new object[] { Language.GetString(key, args) });
    }

    /// <summary>
    /// Fatal level - writes the exception to the fatal log file
    /// </summary>
    public static void Fatal(Exception obj)
    {
        WriteFatalExceptionToFile(obj);
    }
    #endregion

    /// <summary>
    /// Computes 32-bit FNV-1a over the UTF-16 chars: XOR each char into the hash, then multiply by
    /// the FNV prime, wrapping modulo 2^32. Equal texts always give equal keys.
    /// </summary>
    private static int ComputeDedupKey(string s)
    {
        // Case-sensitive, stable for log text; collisions are acceptable for throttling.
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in s)
            {
                hash ^= c;
                hash *= 16777619;
            }

            // The uint bits are reinterpreted as int, so keys can be negative.
            return (int)hash;
        }
    }
}
