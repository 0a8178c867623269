using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace vBot.Core;

public partial class JsonConfig
{
    /// <summary>The legacy .vb file this config was migrated from, or null.</summary>
    public string LegacyVbPath { get; set; }

    public static JsonConfig Load(string file) => new JsonConfig(file);

    /// <summary>The application settings file.</summary>
    public static string DefaultPath() => AppSettingsManager.ConfigPath;

    public bool ContainsKey(string key) => Exists(key);

    public List<string> GetKeys() => GetAllFlattenedKeys();

    public void Flush() => Save();

    /// <summary>
    /// Writes the tree to a "&lt;file&gt;.&lt;pid&gt;.tmp" file, then puts it in the file's place. An
    /// unloaded config is not written, so a file that failed to load is never overwritten.
    /// </summary>
    public void Save()
    {
        lock (_saveLock)
        {
            string json;
            lock (_stateLock)
            {
                if (!_isLoaded) return;
                json = _root.ToJsonString(_jsonOptions);
            }

            try
            {
                EnsurePathExists();
                var tempPath = $"{_path}.{Process.GetCurrentProcess().Id}.tmp";
                File.WriteAllText(tempPath, json);
                if (File.Exists(_path))
                    File.Delete(_path);
                File.Move(tempPath, _path);
            }
            catch (Exception ex)
            {
                Logger.Error($"Failed to save configuration file {_path}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Moves top-level names that hold dots under nested objects, so each value is reachable by its
    /// dotted key. A value already present under the nested key is kept.
    /// </summary>
    public void Normalize()
    {
        lock (_stateLock)
        {
            if (!_isLoaded) return;
            foreach (var name in _root.Select(p => p.Key).Where(k => k.Contains('.')).ToList())
            {
                var value = _root[name];
                _root.Remove(name);
                if (GetNode(name) == null)
                    SetInternal(name, value);
            }
        }
    }

    /// <summary>Enums are stored by name, which GetEnum reads; other values as JSON.</summary>
    private static JsonNode ConvertToNode<T>(T value)
    {
        if (value is null) return null;
        if (value is JsonNode node) return node.Parent == null ? node : node.DeepClone();
        if (value is Enum) return JsonValue.Create(value.ToString());
        return JsonSerializer.SerializeToNode(value);
    }
}
