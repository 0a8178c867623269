using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// A monster, NPC or other character: the common columns, then Level|MaxHealth.
/// </summary>
public class RefObjChar : RefObjCommon
{
    public byte Level;
    public int MaxHealth;

    public override bool Load(ReferenceParser parser)
    {
        if (!LoadCommon(parser)) return false;
        parser.Read(F.Character.Level, out Level);
        parser.Read(F.Character.MaxHealth, out MaxHealth);
        return true;
    }
}
