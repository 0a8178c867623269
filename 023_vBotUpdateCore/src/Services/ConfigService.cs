/*
 * Supplies the updater's settings and reads and writes update and build manifests as JSON files,
 * all through one shared set of serializer options. The configuration is not read from disk: it is
 * built in code with remote mode, the update API base from UpdateEndpoints, a fixed manifest file
 * name and automatic download turned on.
 */
using System.Text.Json;
using vBot.Update.Core.Models;

namespace vBot.Update.Core.Services;

public static class ConfigService
{
    private const string ConfigFileName = "UpdateConfig.json";
    /// <summary>
    /// Indented output keeps saved manifests readable, and case-insensitive names let files whose
    /// keys differ only in letter case still bind on load.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNameCaseInsensitive = true
    };

    public static UpdateConfig LoadConfig(string basePath)
    {
        return new UpdateConfig
        {
            Mode = UpdateMode.Remote,
            RemoteUrl = UpdateEndpoints.GetUpdateApiBaseUrl(),
            ManifestFileName = "update-manifest.json",
            AutoDownload = true,
        };
    }

    public static void SaveConfig(string basePath, UpdateConfig config)
    {
    }

    public static UpdateManifest? LoadManifest(string manifestPath)
    {
        // A missing manifest yields null rather than an exception, and a file holding only the
        // JSON literal null also yields null.
        if (!File.Exists(manifestPath)) return null;
        var json = File.ReadAllText(manifestPath);
        return JsonSerializer.Deserialize<UpdateManifest>(json, JsonOptions);
    }

    public static void SaveManifest(string manifestPath, UpdateManifest manifest)
    {
        var json = JsonSerializer.Serialize(manifest, JsonOptions);
        // Any existing file at the path is overwritten.
        File.WriteAllText(manifestPath, json);
    }

    public static BuildManifest? LoadBuildManifest(string manifestPath)
    {
        // Same contract as LoadManifest: a missing file gives null.
        if (!File.Exists(manifestPath)) return null;
        var json = File.ReadAllText(manifestPath);
        return JsonSerializer.Deserialize<BuildManifest>(json, JsonOptions);
    }

    public static void SaveBuildManifest(string manifestPath, BuildManifest manifest)
    {
        var json = JsonSerializer.Serialize(manifest, JsonOptions);
        File.WriteAllText(manifestPath, json);
    }
}
