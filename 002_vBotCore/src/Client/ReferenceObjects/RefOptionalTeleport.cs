using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// A place a teleport rune takes the character to (refoptionalteleport.txt): Service|ID|ObjName, where
/// ObjName is the key of the place's name text.
/// </summary>
public class RefOptionalTeleport : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public string ObjName;

    public uint PrimaryKey => ID;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        return parser.Read(F.Database.ID, out ID) && parser.Read(F.Common.ObjName, out ObjName);
    }
}

/// <summary>The reference data's optional tables.</summary>
public class RefOptionals
{
    /// <summary>The optional teleports by id.</summary>
    public Dictionary<uint, RefOptionalTeleport> Teleports { get; } = new();
}
