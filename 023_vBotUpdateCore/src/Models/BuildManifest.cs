/*
 * Records the files packed into an archive at build time: a version string, a UTC generation time,
 * and one entry per file with its relative path, hash, size and last-modified time, each under a
 * fixed JSON property name.
 */
using System.Text.Json.Serialization;

namespace vBot.Update.Core.Models;

/// <summary>
/// 构建时生成的 Manifest，用于记录压缩包中包含的文件信息
/// </summary>
public class BuildManifest
{
    [JsonPropertyName("Version")]
    public string Version { get; set; } = "0.0.0";

    /// <summary>
    /// Initialized to DateTime.UtcNow, so JSON without GeneratedAt keeps the object's creation
    /// time.
    /// </summary>
    [JsonPropertyName("GeneratedAt")]
    public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;

    [JsonPropertyName("Files")]
    public List<BuildManifestEntry> Files { get; set; } = new();
}

/// <summary>
/// 构建时文件条目
/// </summary>
public class BuildManifestEntry
{
    [JsonPropertyName("RelativePath")]
    public string RelativePath { get; set; } = string.Empty;

    [JsonPropertyName("Hash")]
    public string Hash { get; set; } = string.Empty;

    [JsonPropertyName("Size")]
    public long Size { get; set; }

    [JsonPropertyName("LastModified")]
    public DateTime LastModified { get; set; }
}
