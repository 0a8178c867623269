using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// The columns items, characters and NPCs share, in this order:
/// Service|ID|CodeName|ObjName|NameStrID|TypeID1|TypeID2|TypeID3|TypeID4|Country|Rarity|
/// ReqLevelType1|ReqLevel1|ReqLevelType2|ReqLevel2|ReqLevelType3|ReqLevel3|ReqLevelType4|ReqLevel4|Speed1|Speed2|AssocFileIcon.
/// A row whose Service is 0 or whose ID or CodeName does not read is not loaded.
/// </summary>
public class RefObjCommon : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public string CodeName;
    public string ObjName;
    public string NameStrID;
    public byte TypeID1, TypeID2, TypeID3, TypeID4;
    public ObjectCountry Country;
    public ObjectRarity Rarity;
    public ObjectReqLevelType ReqLevelType1, ReqLevelType2, ReqLevelType3, ReqLevelType4;
    public byte ReqLevel1, ReqLevel2, ReqLevel3, ReqLevel4;
    public int Speed1, Speed2;
    public string AssocFileIcon;
    /// <summary>Not in the reference files read here; 0.</summary>
    public byte CashItem, Bionic;

    public string NameStrID128 => NameStrID;

    public uint PrimaryKey => ID;

    public virtual bool Load(ReferenceParser parser) => LoadCommon(parser);

    internal bool LoadCommon(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.Database.ID, out ID) || !parser.Read(F.Database.CodeName, out CodeName)) return false;
        parser.Read(F.Common.ObjName, out ObjName);
        parser.Read(F.Common.NameStrID, out NameStrID);
        parser.Read(F.Common.TypeID1, out TypeID1);
        parser.Read(F.Common.TypeID2, out TypeID2);
        parser.Read(F.Common.TypeID3, out TypeID3);
        parser.Read(F.Common.TypeID4, out TypeID4);
        parser.Read(F.Common.Country, out Country);
        parser.Read(F.Common.Rarity, out Rarity);
        parser.Read(F.Common.ReqLevelType1, out ReqLevelType1);
        parser.Read(F.Common.ReqLevel1, out ReqLevel1);
        parser.Read(F.Common.ReqLevelType2, out ReqLevelType2);
        parser.Read(F.Common.ReqLevel2, out ReqLevel2);
        parser.Read(F.Common.ReqLevelType3, out ReqLevelType3);
        parser.Read(F.Common.ReqLevel3, out ReqLevel3);
        parser.Read(F.Common.ReqLevelType4, out ReqLevelType4);
        parser.Read(F.Common.ReqLevel4, out ReqLevel4);
        parser.Read(F.Common.Speed1, out Speed1);
        parser.Read(F.Common.Speed2, out Speed2);
        parser.Read(F.Common.AssocFileIcon, out AssocFileIcon);
        return true;
    }

    /// <summary>
    /// The name text of NameStrID from the loaded names; the code name when there is none.
    /// </summary>
    public virtual string GetRealName(bool displayRarity = false) => GetNameText();

    internal string GetNameText()
    {
        string name = ReferenceManager.ReferenceManagerInstance?.GetTranslation(NameStrID);
        return string.IsNullOrEmpty(name) || name == NameStrID ? CodeName : name;
    }
}
