using System.Text.Json.Serialization;

namespace vBot.Update.Core.Models;

/// <summary>
/// 配置迁移的单个操作
/// </summary>
public class MigrationAction
{
    /// <summary>
    /// 操作类型
    /// </summary>
    [JsonPropertyName("Type")]
    public MigrationActionType Type { get; set; }

    /// <summary>
    /// 目标键名
    /// </summary>
    [JsonPropertyName("Key")]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// 新键名
    /// </summary>
    [JsonPropertyName("NewKey")]
    public string? NewKey { get; set; }

    /// <summary>
    /// 默认值
    /// </summary>
    [JsonPropertyName("DefaultValue")]
    public object? DefaultValue { get; set; }

    /// <summary>
    /// 目标类型
    /// </summary>
    [JsonPropertyName("TargetType")]
    public string? TargetType { get; set; }
}

/// <summary>
/// 配置迁移定义
/// </summary>
public class ConfigMigration
{
    /// <summary>
    /// 目标版本
    /// </summary>
    [JsonPropertyName("Version")]
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// 迁移描述
    /// </summary>
    [JsonPropertyName("Description")]
    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// 迁移操作列表
    /// </summary>
    [JsonPropertyName("Actions")]
    public List<MigrationAction> Actions { get; set; } = new();
}
