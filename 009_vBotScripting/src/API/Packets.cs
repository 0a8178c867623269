namespace vBot.Scripting.API;

/// <summary>
/// Packet hooks that scripts register. The engine calls ClearForOwner when a script unloads;
/// no script API registers a hook yet, so there is nothing to clear.
/// </summary>
public static class Packets
{
    internal static void ClearForOwner(string owner) { }
}
