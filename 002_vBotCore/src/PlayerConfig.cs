using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using vBot.Core;
using Timer = System.Timers.Timer;

namespace vBot.Core;

/// <summary>
/// Static wrapper around JsonConfig so existing vBot scripts can use
/// PlayerConfig.Get, PlayerConfig.Set, etc. without knowing about JSON.
///
/// - Debounced auto-save after Set/Remove.
/// - One-time migration from legacy .vb to .json on load.
/// </summary>
public static class PlayerConfig
{
    private const string LegacyVbExtension = ".vb";

    private static JsonConfig _config;
    private static string _currentCharacterName;
    private static string _currentConfigFilePath;

    private static string _configDirectory
    {
        get
        {
            string dir = Path.Combine(Kernel.BasePath, "Config");
            // Creates the folder on every access, so callers can write into it directly.
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    private static string GetConfigFilePath(string charName)
    {
        string serverFolder = CorServerFolderNames.Current;
        // The file name is "<serverFolder>_<charName>.json", one per server and character.
        return Path.Combine(_configDirectory, serverFolder + "_" + charName + ".json");
    }

    private static string GetConfigNameFilePath(string charName)
    {
        ServerConfig server = Kernel.ServerConfig;
        string serverFolder = CorServerFolderNames.Resolve(server, Kernel.ServerConfig?.Name);
        return Path.Combine(_configDirectory, serverFolder + "_" + charName + ".json");
    }

    private static IEnumerable<string> GetLegacyConfigFilePaths(string charName)
    {
        string primaryPath = Path.ChangeExtension(GetConfigFilePath(charName), LegacyVbExtension);
        yield return primaryPath;
        string namePath = Path.ChangeExtension(GetConfigNameFilePath(charName), LegacyVbExtension);
        // Yields the second path only when it differs, so callers never check the same file twice.
        if (!PathsEqual(primaryPath, namePath))
            yield return namePath;
    }

    /// <summary>
    /// Resolves which config file to load, copying the file found under the resolved server name to the primary path if needed.
    /// </summary>
    private static string GetConfigFilePathForLoad(string charName)
    {
        string charSubdirPath = GetConfigFilePath(charName);
        string namePath = GetConfigNameFilePath(charName);
        if (!File.Exists(charSubdirPath) && File.Exists(namePath))
        {
            // The copy puts the file under the primary path, so later loads and saves use it. If
            // the copy fails, the check below falls back to the file under the resolved server
            // name.
            if (!PathsEqual(charSubdirPath, namePath) && !File.Exists(charSubdirPath))
                TryCopyFileIfMissing(namePath, charSubdirPath, "PlayerConfig.License");
        }
        if (!File.Exists(charSubdirPath) && File.Exists(namePath) && !PathsEqual(charSubdirPath, namePath))
            return namePath;
        // Also returned when neither file exists, so a new config is created under the primary
        // path.
        return charSubdirPath;
    }

    private static bool PathsEqual(string left, string right)
    {
        // Full paths are compared case-insensitively, so two spellings of the same file count as
        // equal.
        return string.Equals(Path.GetFullPath(left), Path.GetFullPath(right), StringComparison.OrdinalIgnoreCase);
    }

    private static void TryCopyFileIfMissing(string sourcePath, string targetPath, string logPrefix)
    {
        try
        {
            // Never overwrites an existing target. Failures are logged rather than thrown, so
            // loading continues.
            if (!File.Exists(sourcePath) || File.Exists(targetPath))
                return;

            string dir = Path.GetDirectoryName(targetPath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            File.Copy(sourcePath, targetPath, overwrite: false);
            Logger.Debug($"{logPrefix} Copied '{Path.GetFileName(sourcePath)}' -> '{Path.GetFileName(targetPath)}'");
        }
        catch (Exception ex)
        {
            Logger.Error($"{logPrefix} Copy failed: {ex.Details()}");
        }
    }

    #region Load / Reload

    /// <summary>
    /// Load config for the given character. If no .json exists but a legacy .vb file does, migrates it to .json (one-time).
    /// The previously loaded config is saved first.
    /// </summary>
    public static void Load(string charName)
    {
        // Stop the previous timer
        if (_saveTimer != null)
        {
            lock (_saveLock)
            {
                _saveTimer.Stop();
            }
        }
        // This must run before the fields below are reassigned, so the previous character's
        // pending changes go to the previous character's file.
        if (_config != null)
        {
            _config.Save();
            Logger.Debug("[PlayerConfig] Saved previous config before loading.");
        }

        _currentCharacterName = charName;
        string jsonPath = GetConfigFilePathForLoad(charName);
        var legacyPaths = GetLegacyConfigFilePaths(charName).ToList(); // materialise to avoid double iterator overhead

        // Migration runs only when no .json exists at either path. The .vb file is left in place,
        // and the .json written here stops migration on later loads.
        if (string.IsNullOrEmpty(jsonPath) || !File.Exists(jsonPath))
        {
            string vbPath = legacyPaths.FirstOrDefault(File.Exists);
            if (vbPath != null)
            {
                MigrateFromVb(vbPath, GetConfigFilePath(charName));
                // Re-resolves so the freshly migrated file is the one loaded.
                jsonPath = GetConfigFilePathForLoad(charName);
            }
        }

        _currentConfigFilePath = jsonPath;
        _config = JsonConfig.Load(jsonPath);
        // Null when no .vb file exists at either legacy path.
        _config.LegacyVbPath = legacyPaths.FirstOrDefault(File.Exists);

        if (_saveTimer != null)
        {
            _saveTimer.Stop(); // cancel any pending save from a previous session
            _saveTimer.Dispose();
        }
        // Each new timer captures its own generation, so a callback from the disposed timer that
        // already fired cannot save the newly loaded config.
        var genLoad = ++_saveGeneration;
        // 30_000 ms gives a 30-second quiet period. AutoReset false makes it fire once per burst
        // of changes.
        _saveTimer = new Timer(30_000) { AutoReset = false };
        // Elapsed runs on a thread-pool thread, so this Save runs off the caller's thread.
        _saveTimer.Elapsed += (s, e) => { if (_saveGeneration == genLoad) Save(); };
        Logger.Debug("[PlayerConfig] Loaded config, debounced save after changes.");
    }

    /// <summary>
    /// Reload config from current character's file.
    /// Keeps debounced save enabled for the current character.
    /// </summary>
    public static void Reload()
    {
        // Does nothing until Load has run. Changes not yet saved are replaced by the file's
        // contents, and no migration is attempted.
        if (_config == null) return;
        if (_saveTimer != null)
        {
            lock (_saveLock)
            {
                _saveTimer.Stop();
            }
        }

        var charName = _currentCharacterName;
        if (string.IsNullOrEmpty(charName))
        {
            Logger.Error("[PlayerConfig] Reload called with no character name.");
            return;
        }

        string jsonPath = GetConfigFilePathForLoad(charName);
        _config = JsonConfig.Load(jsonPath);
        _currentConfigFilePath = jsonPath;

        if (_saveTimer != null)
        {
            _saveTimer.Stop();
            _saveTimer.Dispose();
        }
        var genReload = ++_saveGeneration;
        _saveTimer = new Timer(30_000) { AutoReset = false };
        _saveTimer.Elapsed += (s, e) => { if (_saveGeneration == genReload) Save(); };
        Logger.Debug("[PlayerConfig] Reloaded config, debounced save after changes.");
    }

    #endregion

    #region Auto-Save (debounced)

    private static Timer _saveTimer;
    private static readonly object _saveLock = new object();
    private static volatile int _saveGeneration = 0; // incremented to discard stale save timer callbacks

    /// <summary>
    /// Restart the debounce timer so the actual write happens shortly after changes stop.
    /// </summary>
    private static void ScheduleSave()
    {
        if (_saveTimer == null) return;
        lock (_saveLock)
        {
            // Stop then Start restarts the full interval, so every Set or Remove pushes the write
            // back another 30 seconds. This does nothing before the first Load.
            _saveTimer.Stop();
            _saveTimer.Start();
        }
    }
    #endregion

    #region Public API

    /// <summary>
    /// Full path to the current config file (.json), or null if not loaded.
    /// </summary>
    public static string CurrentFilePath =>
        string.IsNullOrEmpty(_currentConfigFilePath)
            ? (_currentCharacterName != null ? GetConfigFilePathForLoad(_currentCharacterName) : null)
            : _currentConfigFilePath;

    /// <summary>
    /// Atomically bump the generation counter and suspend the debounce timer, then flush the current config.
    /// </summary>
    public static void FlushAndSuspendSave()
    {
        lock (_saveLock)
        {
            // Any Elapsed callback already queued, and every later one from this timer, sees a
            // newer generation and skips Save. Debounced saving stays off until the next Load or
            // Reload builds a new timer.
            _saveGeneration++;
            _saveTimer?.Stop();
        }
        _config?.Flush();
    }

    /// <summary>Check if a key exists in the config.</summary>
    public static bool Exists(string key) => _config?.ContainsKey(key) == true;

    /// <summary>Get a typed value from config.</summary>
    public static T Get<T>(string key, T defaultValue = default)
    {
        if (_config == null) return defaultValue;
        return _config.Get(key, defaultValue);
    }

    /// <summary>Get an enum value from config (expects string name as stored).</summary>
    public static TEnum GetEnum<TEnum>(string key, TEnum defaultValue = default)
        where TEnum : struct
    {
        if (_config == null) return defaultValue;
        return _config.GetEnum(key, defaultValue);
    }

    /// <summary>Store a value. Debounced save after idle.</summary>
    public static void Set<T>(string key, T value)
    {
        // Before any Load, values are silently discarded.
        if (_config != null)
        {
            _config.Set(key, value);
            ScheduleSave();
        }
    }

    /// <summary>Remove a key from the config.</summary>
    public static bool Delete(string key) => Remove(key);

    public static bool Remove(string key)
    {
        if (_config == null) return false;
        var result = _config.Remove(key);
        // Only an actual removal triggers a save.
        if (result) ScheduleSave();
        return result;
    }

    /// <summary>Get an array of typed values.</summary>
    public static T[] GetArray<T>(string key, char delimiter = ',')
    {
        if (_config == null) return Array.Empty<T>();
        // Empty items between delimiters are dropped, so "a,,b" yields two elements.
        return _config.GetArray<T>(key, delimiter, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>Get an array of enum values.</summary>
    public static TEnum[] GetEnums<TEnum>(string key, char delimiter = ',')
        where TEnum : struct
    {
        if (_config == null) return Array.Empty<TEnum>();
        return _config.GetEnums<TEnum>(key, delimiter);
    }

    /// <summary>Store an array of values as delimiter-separated string.</summary>
    public static void SetArray<T>(string key, IEnumerable<T> values, string delimiter = ",")
    {
        if (_config != null)
        {
            _config.SetArray(key, values, delimiter);
            ScheduleSave();
        }
    }

    /// <summary>
    /// Force save current config to disk.
    /// </summary>
    public static void Save()
    {
        if (_config == null) return;
        _config.Save();
        Logger.Debug("[PlayerConfig] Saved config.");
        // Raised after every write, including those from the debounce timer thread.
        ScriptEvents.Raise("PlayerConfigSaved");
    }

    #endregion

    #region Migration

    /// <summary>
    /// Legacy keys that clash with longer keys (e.g. "Nameless" vs "Nameless Bot")
    /// and the names they are migrated to.
    /// </summary>
    private static readonly Dictionary<string, string> _conflictRenames =
        new(StringComparer.Ordinal)
        {
            ["Nameless"] = "Nameless Story",
        };

    private static void MigrateFromVb(string vbPath, string jsonPath)
    {
        try
        {
            string[] lines = File.ReadAllLines(vbPath);
            var config = JsonConfig.Load(jsonPath);
            int count = 0;

            List<(string key, string value)> entries = new List<(string, string)>();
            foreach (string s in lines)
            {
                // Blank and whitespace-only lines are skipped.
                string line = s?.Trim(); // Trims leading and trailing whitespaces [" ", "\t"]
                if (!string.IsNullOrEmpty(line))
                {
                    string key = null;
                    string value = string.Empty;
                    int start = line.IndexOf('[');
                    int end = line.LastIndexOf(']');

                    // Bracket form "key[value]" takes the value between the first '[' and the last
                    // ']', so "Loot[a[b]]" gives key "Loot", value "a[b]". Requiring start > 0
                    // rejects an empty key.
                    if (start > 0 && end > start)
                    {
                        key = line.Substring(0, start);
                        value = line.Substring(start + 1, end - start - 1);
                    }
                    else if (line.Contains(','))
                    {
                        // Splits at the first comma only, so "A,1,2" gives key "A", value "1,2".
                        // Lines with neither form are skipped.
                        string[] parts = line.Split(new[] { ',' }, 2);
                        if (parts.Length == 2)
                        {
                            key = parts[0];
                            value = parts[1];
                        }
                    }

                    if (!string.IsNullOrEmpty(key))
                        entries.Add((key, value));
                }
            }

            // Built from all keys before any are written, so a clash is detected regardless of
            // line order.
            HashSet<string> usedKeys = new(entries.Select(k => k.key), StringComparer.Ordinal);
            foreach ((string key, string value) in entries)
            {
                bool conflict = false;
                string prefix = key + " ";
                foreach (string other in usedKeys)
                {
                    // A key clashes when any key in the file starts with it followed by a space, so
                    // "Nameless" clashes with "Nameless Bot". The key's own entry never matches,
                    // because its prefix adds a trailing space.
                    if (!other.StartsWith(prefix, StringComparison.Ordinal)) continue;
                    conflict = true; // a longer key starting with this one exists
                    break;
                }

                if (conflict)
                {
                    // A clashing key is written only if it has a rename and a non-empty value.
                    // Otherwise it is dropped and only logged.
                    if (_conflictRenames.TryGetValue(key, out string renamed) && !string.IsNullOrEmpty(value))
                    {
                        config.Set(renamed, value);
                        count++;
                        Logger.Debug($"Migrated config key {key} → {renamed}");
                        continue;
                    }
                    Logger.Debug($"Config key can't be migrated safely, it is used by us too: {key}");
                }
                else
                {
                    config.Set(key, value);
                    count++;
                }
            }

            config.Save();
            Logger.Info(LogCategory.Config, $"Migrated {count} entries → '{Path.GetFileName(jsonPath)}'");
        }
        catch (Exception ex)
        {
            Logger.Error($"Migration failed: {ex.Details()}");
        }
    }

    /// <summary>
    /// Copies values of renamed legacy keys from the .vb file into the config where the new key is missing.
    /// </summary>
    private static void FixupConflictingKeys(JsonConfig config, string legacyVbPath)
    {
        if (config.ContainsKey("Nameless Story")) return;
        if (!File.Exists(legacyVbPath)) return;

        try
        {
            string[] lines = File.ReadAllLines(legacyVbPath);
            foreach (string s in lines)
            {
                string line = s?.Trim();
                if (string.IsNullOrEmpty(line)) continue;

                int split = line.IndexOf('[');
                int valueEnd = line.LastIndexOf(']');
                if (split <= 0) continue;
                if (valueEnd <= split) continue;

                string oldEntry = line.Substring(0, split);
                if (!_conflictRenames.TryGetValue(oldEntry, out string newKey)) continue;

                string value = line.Substring(split + 1, valueEnd - split - 1);
                if (string.IsNullOrEmpty(value)) continue;

                if (!config.ContainsKey(newKey))
                {
                    config.Set(newKey, value);
                    Logger.Info(LogCategory.Config, $"Config conflict fixup: {oldEntry} → {newKey}");
                }
            }
            config.Save();
        }
        catch (Exception ex)
        {
            Logger.Debug($"FixupConflictingKeys failed: {ex.Details()}");
        }
    }

    #endregion
}
