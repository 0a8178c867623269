/*
 * Defines the root of an update manifest as read from JSON: signature, version, release date, a
 * mandatory flag, the package URL, size and hash, a full-package flag and release ID, per-file
 * entries, pre- and post-command strings, migration strings and release notes. Mandatory defaults
 * to true, so a manifest that omits it is treated as required. JSON-ignored properties expose some
 * of these values under the Core* and DownloadSize names without adding them to serialized output.
 */
using System.Text.Json.Serialization;

namespace vBot.Update.Core.Models;

/// <summary>
/// 更新清单的根数据结构
/// </summary>
public class UpdateManifest
{
    /// <summary>
    /// 数字签名
    /// </summary>
    [JsonPropertyName("Signature")]
    public string Signature { get; set; } = string.Empty;

    [JsonPropertyName("Version")]
    public string Version { get; set; } = "0.0.0";

    /// <summary>
    /// Defaults to the construction time in UTC when the JSON omits ReleaseDate.
    /// </summary>
    [JsonPropertyName("ReleaseDate")]
    public DateTime ReleaseDate { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// 是否强制更新
    /// </summary>
    [JsonPropertyName("Mandatory")]
    public bool Mandatory { get; set; } = true;

    [JsonPropertyName("DownloadUrl")]
    public string DownloadUrl { get; set; } = string.Empty;

    private bool _fullPackage = false;
    /// <summary>
    /// 全量包模式
    /// </summary>
    [JsonPropertyName("FullPackage")]
    public bool FullPackage
    {
        get => _fullPackage;
        set => _fullPackage = value;
    }

    private string _releaseId = string.Empty;
    /// <summary>
    /// 发布ID - 用于标识特定的更新版本
    /// </summary>
    [JsonPropertyName("ReleaseId")]
    public string ReleaseId
    {
        get => _releaseId;
        set => _releaseId = value;
    }

    private long _packageSize = 0;
    /// <summary>
    /// 压缩包大小（字节）
    /// </summary>
    [JsonPropertyName("PackageSize")]
    public long PackageSize
    {
        get => _packageSize;
        set => _packageSize = value;
    }

    private string _packageHash = string.Empty;
    /// <summary>
    /// 压缩包哈希
    /// </summary>
    [JsonPropertyName("PackageHash")]
    public string PackageHash
    {
        get => _packageHash;
        set => _packageHash = value;
    }

    [JsonPropertyName("Files")]
    public List<UpdateFile> Files { get; set; } = new();

    [JsonPropertyName("PreCommands")]
    public List<string> PreCommands { get; set; } = new();

    [JsonPropertyName("PostCommands")]
    public List<string> PostCommands { get; set; } = new();

    [JsonPropertyName("Migrations")]
    public List<string> Migrations { get; set; } = new();

    // The core's UpdateManager reads the manifest under these names.
    [JsonIgnore] public string CoreVersion => Version;
    /// <summary>
    /// Each alias reads its backing property on every access, so setting Mandatory, DownloadUrl or
    /// PackageSize changes these as well.
    /// </summary>
    [JsonIgnore] public bool CoreRequired => Mandatory;
    [JsonIgnore] public string CoreUrl => DownloadUrl;
    [JsonIgnore] public long DownloadSize => PackageSize;

    [JsonPropertyName("ReleaseNotes")]
    public string ReleaseNotes { get; set; } = string.Empty;
}
