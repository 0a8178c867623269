namespace vBot.Scripting.API;

/// <summary>
/// Names the per-server part of a script's config file: the active server profile's name, made
/// safe for a file name.
/// </summary>
internal static class ServerConfigPathResolver
{
    /// <summary>The active server profile's name, or "default" when none is chosen.</summary>
    public static string GetActiveStorageServerName()
    {
        var name = vBot.Core.Kernel.ActiveServerConfig?.Name;
        return string.IsNullOrWhiteSpace(name) ? "default" : name;
    }

    /// <summary>Replaces each character a file name cannot hold with '_'.</summary>
    public static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }
}
