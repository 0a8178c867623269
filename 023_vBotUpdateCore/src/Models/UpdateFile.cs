/*
 * Describes one file in an update: its relative path, hash, size and the action to take, which
 * defaults to Replace. Tag is a JSON-ignored alias of Action, and SizeFormatted gives a readable
 * size.
 */
using System.Text.Json.Serialization;

namespace vBot.Update.Core.Models;

/// <summary>
/// 单个更新文件的信息
/// </summary>
public class UpdateFile
{
    [JsonPropertyName("RelativePath")]
    public string RelativePath { get; set; } = string.Empty;

    [JsonPropertyName("Hash")]
    public string Hash { get; set; } = string.Empty;

    private long _size;
    [JsonPropertyName("Size")]
    public long Size
    {
        get => _size;
        set => _size = value;
    }

    private UpdateAction _action = UpdateAction.Replace;
    [JsonPropertyName("Action")]
    public UpdateAction Action
    {
        get => _action;
        set => _action = value;
    }

    /// <summary>The core's UpdateManager reads the action as Tag.</summary>
    [JsonIgnore] public UpdateAction Tag => Action;

    /// <summary>
    /// 获取格式化的文件大小
    /// </summary>
    [JsonIgnore]
    public string SizeFormatted => FormatSize(Size);

    private static string FormatSize(long bytes)
    {
        // Integer division truncates, so 1536 gives 1KB and 1048575 gives 1023KB. Sizes from 1 MB
        // upward show whole megabytes only.
        if (bytes < 1024) return $"{bytes}B";
        if (bytes < 1024 * 1024) return $"{bytes / 1024}KB";
        return $"{bytes / (1024 * 1024)}MB";
    }
}
