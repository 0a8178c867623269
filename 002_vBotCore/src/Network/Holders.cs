// Small helper classes the network files call and no file declares; each forwards to what its
// callers show it stands for.

namespace vBot.Core.Network;

internal sealed class LogSystem
{
    public static readonly LogSystem Instance = new();

    public void LogError(string message) => Log.Error(message);
}

/// <summary>Whether the client uses the large opcode set; nothing sets it yet.</summary>
internal static class TypeForm
{
    public static bool _LARGE_OPCODES_;
}

internal static class Lang
{
    public static string GetString(string key) => Language.GetString(key);

    /// <summary>The text of key in the section; the fallback when the table has none.</summary>
    public static string GetString(string key, string section, string fallback) => Language.GetString(key) ?? fallback;
}
