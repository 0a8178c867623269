using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Client;

public partial class ReferenceManager
{
    public RefOptionals Optionals { get; } = new();

    /// <summary>The optional teleport whose name text or name key is this name (any case).</summary>
    public bool TryGetTeleport(string name, out RefOptionalTeleport teleport)
    {
        teleport = Optionals.Teleports.Values.FirstOrDefault(t => string.Equals(GetLocationName(t), name, StringComparison.OrdinalIgnoreCase)
            || string.Equals(t.ObjName, name, StringComparison.OrdinalIgnoreCase));
        return teleport != null;
    }

    /// <summary>The place's name text (its key when the texts lack it).</summary>
    public string GetLocationName(RefOptionalTeleport teleport) => Names.GetString(teleport.ObjName);
}
