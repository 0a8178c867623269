/*
 * Keeps a process-wide, case-insensitive table of named server configurations that is stored in a
 * JSON file and guarded by one lock. Load or LoadFromFile replaces the table from disk and copies
 * each dictionary key into its entry's Name. It then fills any blank ServerName values and saves
 * if it filled one. Each mutating call changes the table under the lock and then calls Save, which
 * writes a temporary file and moves it into place. The class also maps ServerType to and from
 * GameClientType and supplies display names for the types offered for selection.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace vBot.Core;

public static class ServerConfigManager
{
    private static readonly object _lock = new();
    /// <summary>
    /// Keys are compared ordinally ignoring case, so "Main" and "main" name the same entry in Get,
    /// Exists, Remove and Rename.
    /// </summary>
    private static Dictionary<string, ServerConfig> _configs = new(StringComparer.OrdinalIgnoreCase);
    private static string _configPath = string.Empty;
    /// <summary>
    /// Set when a load throws. Save reads it to copy the unreadable file to a timestamped .bak
    /// before overwriting it, then clears it, so only the first save after a failed load makes a
    /// copy.
    /// </summary>
    private static bool _loadFailed;
    
    /// <summary>
    /// Shared by load and save: properties use camelCase names, enums are written as camelCase
    /// strings and null properties are left out when writing.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase) },
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// GetAllServerTypes returns entries in this order; other ServerType values can still be mapped
    /// and named but are not offered here.
    /// </summary>
    public static readonly ServerType[] SelectableServerTypes =
    [
        ServerType.VSRO188,
        ServerType.BlackRogue,
        ServerType.ThSRO,
        ServerType.VSRO193,
        ServerType.VSRO274,
        ServerType.JSRO,
        ServerType.SilkroadR
    ];

    public static string ConfigPath => _configPath;
    /// <summary>
    /// Returns an array copied under the lock, so callers can iterate it while the table changes.
    /// </summary>
    public static string[] ConfigNames { get { lock (_lock) return _configs.Keys.ToArray(); } }
    public static int Count { get { lock (_lock) return _configs.Count; } }
    public static bool Any() { lock (_lock) return _configs.Count > 0; }

    public static void Load()
    {
        // The path is resolved from the application base directory as config/servers.json.
        _configPath = Path.Combine(AppContext.BaseDirectory, "config", "servers.json");
        LoadFromFile(_configPath);
    }

    public static void LoadFromFile(string path)
    {
        // Assigned before the lock is taken, so a later Save writes to this path even when the
        // load fails.
        _configPath = path;
        lock (_lock)
        {
            // Clearing first means a missing, empty or whitespace-only file leaves zero
            // configurations instead of the previous set.
            _configs.Clear();
            _loadFailed = false;
            try
            {
                if (File.Exists(path))
                {
                    var json = File.ReadAllText(path);
                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        var deserialized = JsonSerializer.Deserialize<Dictionary<string, ServerConfig>>(json, _jsonOptions);
                        if (deserialized != null)
                        {
                            foreach (var kvp in deserialized)
                            {
                                // The key wins, and any name stored inside the JSON value is
                                // overwritten with it.
                                kvp.Value.Name = kvp.Key;
                                _configs[kvp.Key] = kvp.Value;
                            }
                        }
                    }
                }
                Logger.WriteLine($"[ServerConfig] 已加载 {_configs.Count} 個配置");
            }
            catch (Exception ex)
            {
                Logger.WriteLine($"[ServerConfig] 載入失敗: {path}, {ex.Message}");
                // Any entries added before the exception are discarded, so a failed load leaves
                // the table empty.
                _configs.Clear();
                _loadFailed = true;
                Log.CreateLog("設置1: 主機名-> vSRO188.");
            }
        }
        // Runs after the lock is released; it takes the lock itself and may call Save.
        MigrateMissingServerNames();
    }

    private static void MigrateMissingServerNames()
    {
        bool needsMigration = false;
        lock (_lock)
        {
            foreach (var config in _configs.Values)
            {
                if (string.IsNullOrWhiteSpace(config.ServerName))
                {
                    // Host is preferred, and Name is used only when Host is blank. For example,
                    // with ServerName "" and Host " srv1 ", ServerName becomes "srv1" after Trim.
                    var fallbackName = string.IsNullOrWhiteSpace(config.Host) ? config.Name : config.Host;
                    if (!string.IsNullOrWhiteSpace(fallbackName))
                    {
                        config.ServerName = fallbackName.Trim();
                        needsMigration = true;
                        Logger.WriteLine($"[ServerConfig] 補齊伺服器名稱: {config.Name} -> {config.ServerName}");
                    }
                }
            }
        }

        // Writes back only when at least one name was filled, so loading an already complete file
        // does not rewrite it.
        if (needsMigration)
        {
            Save();
        }
    }

    public static void Save()
    {
        lock (_lock)
        {
            try
            {
                var directory = Path.GetDirectoryName(_configPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                
                if (_loadFailed && File.Exists(_configPath))
                {
                    // The file that could not be loaded is kept aside before it is replaced.
                    File.Copy(_configPath, $"{_configPath}.{DateTime.UtcNow:yyyyMMddHHmmss}.bak", false);
                    _loadFailed = false;
                }

                // The whole table is serialized under the lock, so the file reflects one
                // consistent snapshot. Dictionary keys become the top-level property names.
                var json = JsonSerializer.Serialize(_configs, _jsonOptions);
                var tempPath = _configPath + ".tmp";
                // Writing to .tmp first leaves the existing file untouched if the write fails. The
                // old file is deleted only after the new content is fully written.
                File.WriteAllText(tempPath, json);
                
                if (File.Exists(_configPath))
                {
                    File.Delete(_configPath);
                }
                File.Move(tempPath, _configPath);
                
                Logger.WriteLine($"[ServerConfig] 已保存 {_configs.Count} 個配置");
            }
            catch (Exception ex)
            {
                // Failures are only logged. The in-memory table keeps its changes and the caller
                // gets no result either way.
                Logger.WriteLine($"[ServerConfig] 保存失敗: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Returns null for a null, empty or unknown name. The stored instance itself is returned, so
    /// edits to it are seen by other callers and reach disk at the next Save.
    /// </summary>
    public static ServerConfig Get(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
            
        lock (_lock)
        {
            return _configs.TryGetValue(name, out var config) ? config : null;
        }
    }

    public static List<ServerConfig> GetAll()
    {
        lock (_lock)
        {
            // The list is new, but its elements are the stored instances.
            return _configs.Values.ToList();
        }
    }

    public static void AddOrUpdate(ServerConfig config)
    {
        // Name is the key. The object is stored by reference and replaces any entry whose name
        // matches ignoring case.
        if (config == null || string.IsNullOrWhiteSpace(config.Name))
            throw new ArgumentException("ServerConfig 或名稱不能為空");
        
        lock (_lock)
        {
            _configs[config.Name] = config;
        }
        Save();
    }

    public static bool Remove(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;
            
        bool removed;
        lock (_lock)
        {
            removed = _configs.Remove(name);
        }
        
        if (removed)
            Save();
            
        return removed;
    }

    /// <summary>
    /// Returns false and changes nothing when either name is empty, oldName is absent or newName
    /// already exists ignoring case. For example, renaming "a" to "A" returns false because
    /// ContainsKey("A") finds "a".
    /// </summary>
    public static bool Rename(string oldName, string newName)
    {
        if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
            return false;
            
        lock (_lock)
        {
            if (!_configs.TryGetValue(oldName, out var config))
                return false;
                
            if (_configs.ContainsKey(newName))
                return false;
                
            _configs.Remove(oldName);
            config.Name = newName;
            _configs[newName] = config;
        }
        
        // Both calls run outside the lock. The rename is logged even if Save failed, since Save
        // reports nothing.
        Save();
        RecordRename(oldName, newName);
        return true;
    }
    
    /// <summary>
    /// Appends one UTC line, "time | old | new", to servers_renames.txt next to the config file.
    /// Errors are logged and do not change Rename's result.
    /// </summary>
    private static void RecordRename(string oldName, string newName)
    {
        try
        {
            var directory = Path.GetDirectoryName(_configPath);
            if (string.IsNullOrWhiteSpace(directory))
                return;

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
                
            var renamesPath = Path.Combine(directory, "servers_renames.txt");
            var lines = new[]
            {
                $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} | {oldName} | {newName}"
            };
            
            File.AppendAllLines(renamesPath, lines);
        }
        catch (Exception ex)
        {
            Logger.WriteLine($"[ServerConfig] 記錄重命名失敗: {ex.Message}");
        }
    }

    public static bool Exists(string name)
    {
        if (string.IsNullOrEmpty(name))
            return false;

        lock (_lock) return _configs.ContainsKey(name);
    }

    /// <summary>
    /// Unlisted values fall back to Vietnam. Several types share Vietnam, so
    /// FromGameClientType(ToGameClientType(BlackRogue)) yields VSRO188, not BlackRogue.
    /// </summary>
    public static GameClientType ToGameClientType(ServerType serverType)
    {
        return serverType switch
        {
            ServerType.VSRO188 => GameClientType.Vietnam,
            ServerType.BlackRogue => GameClientType.Vietnam,
            ServerType.ThSRO => GameClientType.Thailand,
            ServerType.VSRO193 => GameClientType.Vietnam193,
            ServerType.VSRO274 => GameClientType.Vietnam274,
            ServerType.CSROSilkroadR => GameClientType.Chinese,
            ServerType.JSRO => GameClientType.Japanese_Old,
            ServerType.ECSRO => GameClientType.Vietnam,
            ServerType.V1065 => GameClientType.Vietnam,
            ServerType.SilkroadR => GameClientType.Rigid,
            _ => GameClientType.Vietnam
        };
    }

    /// <summary>
    /// Client types not listed map to VSRO188.
    /// </summary>
    public static ServerType FromGameClientType(GameClientType clientType)
    {
        return clientType switch
        {
            GameClientType.Vietnam => ServerType.VSRO188,
            GameClientType.Thailand => ServerType.ThSRO,
            GameClientType.Vietnam193 => ServerType.VSRO193,
            GameClientType.Vietnam274 => ServerType.VSRO274,
            GameClientType.Chinese => ServerType.CSROSilkroadR,
            GameClientType.Japanese_Old => ServerType.JSRO,
            GameClientType.Rigid => ServerType.SilkroadR,
            _ => ServerType.VSRO188
        };
    }

    /// <summary>
    /// Values not listed fall back to the enum member's name.
    /// </summary>
    public static string GetServerTypeDisplayName(ServerType serverType)
    {
        return serverType switch
        {
            ServerType.VSRO188 => "標準 188/1025",
            ServerType.BlackRogue => "黑笑談 188/1025",
            ServerType.ThSRO => "泰國 188/1025",
            ServerType.VSRO193 => "標準 193/1280",
            ServerType.VSRO274 => "標準 274/4103",
            ServerType.CSROSilkroadR => "中國 CSRO",
            ServerType.JSRO => "日本 JSRO",
            ServerType.ECSRO => "ECSRO",
            ServerType.V1065 => "V1065",
            ServerType.SilkroadR => "SilkroadR 完成",
            _ => serverType.ToString()
        };
    }

    /// <summary>
    /// Pairs each selectable type with its display name, in SelectableServerTypes order.
    /// </summary>
    public static (ServerType, string)[] GetAllServerTypes()
    {
        return SelectableServerTypes.Select(t => (t, GetServerTypeDisplayName(t))).ToArray();
    }
}
