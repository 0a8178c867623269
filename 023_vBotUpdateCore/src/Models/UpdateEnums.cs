namespace vBot.Update.Core.Models;

/// <summary>
/// Where UpdateConfig finds the manifest: a local folder or a remote server. Manual is read by the
/// core's UpdateManager.
/// </summary>
public enum UpdateMode
{
    Local,
    Remote,
    Manual
}

/// <summary>
/// What the replacer does with one manifest entry. Update is read by the core's UpdateManager.
/// </summary>
public enum UpdateAction
{
    Replace,
    Add,
    Update,
    Delete
}

/// <summary>
/// Kind of a MigrationAction on a config key (NewKey for Rename, DefaultValue for Add, TargetType
/// for ConvertType).
/// </summary>
public enum MigrationActionType
{
    Add,
    Rename,
    Delete,
    ConvertType
}
