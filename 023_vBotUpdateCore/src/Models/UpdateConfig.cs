/*
 * Holds the update settings: a local folder or a remote server as the source, the folder path and
 * base URL, the manifest file name, auto-download and a timeout in seconds, each serialized under
 * a fixed JSON name. Loading is delegated to ConfigService. GetManifestPath picks the folder or
 * the URL according to Mode, and IsDefault compares each setting with a freshly constructed
 * instance.
 */
using System.Text.Json.Serialization;

namespace vBot.Update.Core.Models;

/// <summary>
/// 更新配置
/// </summary>
public class UpdateConfig
{
    private UpdateMode _mode = UpdateMode.Local;
    /// <summary>
    /// 更新模式：本地文件夹 或 远程服务器
    /// </summary>
    [JsonPropertyName("Mode")]
    public UpdateMode Mode
    {
        get => _mode;
        set => _mode = value;
    }

    private string _localPath = @"C:\vBotUpdate";

    /// <summary>
    /// 本地更新文件夹路径（本地更新模式）
    /// </summary>
    [JsonPropertyName("LocalPath")]
    public string LocalPath
    {
        get => _localPath;
        set => _localPath = value;
    }

    private string _remoteUrl = "https://your-server.com/vbot/updates";

    /// <summary>
    /// 远程更新服务器URL（远程更新模式）
    /// </summary>
    [JsonPropertyName("RemoteUrl")]
    public string RemoteUrl
    {
        get => _remoteUrl;
        set => _remoteUrl = value;
    }

    private string _manifestFileName = "update-manifest.json";

    /// <summary>
    /// 更新信息文件名（默认 update-manifest.json）
    /// </summary>
    [JsonPropertyName("ManifestFileName")]
    public string ManifestFileName
    {
        get => _manifestFileName;
        set => _manifestFileName = value;
    }

    private bool _autoDownload = true;

    /// <summary>
    /// 是否自动下载
    /// </summary>
    [JsonPropertyName("AutoDownload")]
    public bool AutoDownload
    {
        get => _autoDownload;
        set => _autoDownload = value;
    }

    private int _timeoutSeconds = 30;

    /// <summary>
    /// 下载超时时间（秒）
    /// </summary>
    [JsonPropertyName("TimeoutSeconds")]
    public int TimeoutSeconds
    {
        get => _timeoutSeconds;
        set => _timeoutSeconds = value;
    }

    // The core's UpdateManager reads the config under these names.
    public static UpdateConfig Load(string basePath) => Services.ConfigService.LoadConfig(basePath);
    /// <summary>
    /// JSON-ignored aliases that read the backing properties, so these values are not written a
    /// second time under the alternate names.
    /// </summary>
    [JsonIgnore] public string LocalCorePath => LocalPath;
    [JsonIgnore] public string SourceUrl => RemoteUrl;

    /// <summary>
    /// 获取更新信息文件的完整路径
    /// </summary>
    public string GetManifestPath()
    {
        // Local mode joins the folder and file name with Path.Combine. Remote mode trims trailing
        // slashes first, so a base URL ending in '/' does not produce '//' before the file name.
        return Mode == UpdateMode.Local
            ? Path.Combine(LocalPath, ManifestFileName)
            : $"{RemoteUrl.TrimEnd('/')}/{ManifestFileName}";
    }

    /// <summary>
    /// 检查配置是否为默认值
    /// </summary>
    public bool IsDefault()
    {
        // A new instance carries the field initializers, so the check follows any change to those
        // defaults. Any differing setting makes the result false, and the strings are compared
        // ordinally and case-sensitively.
        var defaultConfig = new UpdateConfig();
        return Mode == defaultConfig.Mode &&
               LocalPath == defaultConfig.LocalPath &&
               RemoteUrl == defaultConfig.RemoteUrl &&
               ManifestFileName == defaultConfig.ManifestFileName &&
               AutoDownload == defaultConfig.AutoDownload &&
               TimeoutSeconds == defaultConfig.TimeoutSeconds;
    }
}
