/*
 * Loads one row of magic-option reference data into public fields, keyed by Id through PrimaryKey.
 * A row is rejected when Service is missing or zero, or when ID or Group cannot be read. Level,
 * MaxValue and the two type columns are read without checking the result.
 */
using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// A magic option of one degree (Level) for one kind of item: Service|ID|Group|Level|MaxValue|TypeID3|TypeID4.
/// </summary>
public class RefMagicOpt : IKeyedLoadable<uint>
{
    public byte Service;
    public uint Id;
    public string Group;
    public byte Level;
    public int MaxValue;
    public byte TypeID3, TypeID4;

    public uint PrimaryKey => Id;

    public bool Load(ReferenceParser parser)
    {
        // A row whose Service is 0 is rejected the same way as one whose Service cannot be read at
        // all.
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.Database.ID, out Id) || !parser.Read(F.MagicOption.Group, out Group)) return false;
        parser.Read(F.MagicOption.Level, out Level);
        parser.Read(F.MagicOption.MaxValue, out MaxValue);
        parser.Read(F.MagicOption.TypeID3, out TypeID3);
        parser.Read(F.MagicOption.TypeID4, out TypeID4);
        return true;
    }
}
