/*
 * Loads one quest row keyed by ID, and rejects rows with a missing or zero Service or without ID
 * and CodeName. NameString turns NameStrID into text through the reference manager. It falls back
 * to the raw NameStrID when no manager exists or the lookup gives null.
 */
using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// A quest: Service|ID|CodeName|Level|NameStrID.
/// </summary>
public class RefQuest : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public string CodeName;
    public byte Level;
    public string NameStrID;

    public uint PrimaryKey => ID;

    public string NameString => ReferenceManager.ReferenceManagerInstance?.GetTranslation(NameStrID) ?? NameStrID;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.Database.ID, out ID) || !parser.Read(F.Database.CodeName, out CodeName)) return false;
        parser.Read(F.Quest.Level, out Level);
        // The last column is read with ReadOrEnd instead of Read, and its result is not checked.
        parser.ReadOrEnd(F.Quest.NameStrID, out NameStrID);
        return true;
    }
}
