/*
 * Loads teleport points and the links between them. RefTeleport is keyed by ID and needs a
 * non-zero Service, an ID and a CodeName. Its associated object, zone, region and position columns
 * are optional. RefTeleportLink has no key. It joins an OwnerTeleport to a TargetTeleport, both
 * required, with a fee and five Restrict/Data groups read in fixed order.
 */
using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// A teleport point: Service|ID|CodeName|AssocRefObjCodeName|AssocRefObjId|ZoneName|GenRegionID|GenPos_X|GenPos_Y|GenPos_Z.
/// </summary>
public class RefTeleport : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public string CodeName;
    public string AssocRefObjCodeName;
    public uint AssocRefObjId;
    public string ZoneName;
    public ushort GenRegionID;
    /// <summary>
    /// GenRegionID and the three GenPos values are stored exactly as read; nothing here converts
    /// them to another coordinate form.
    /// </summary>
    public short GenPos_X, GenPos_Y, GenPos_Z;

    public uint PrimaryKey => ID;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.Database.ID, out ID) || !parser.Read(F.Database.CodeName, out CodeName)) return false;
        // Every column after CodeName is optional, so a point with only Service, ID and CodeName
        // still loads.
        parser.Read(F.Teleport.AssocRefObjCodeName, out AssocRefObjCodeName);
        parser.Read(F.Teleport.AssocRefObjId, out AssocRefObjId);
        parser.Read(F.Teleport.ZoneName, out ZoneName);
        parser.Read(F.Teleport.GenRegionID, out GenRegionID);
        parser.Read(F.Teleport.GenPos_X, out GenPos_X);
        parser.Read(F.Teleport.GenPos_Y, out GenPos_Y);
        parser.Read(F.Teleport.GenPos_Z, out GenPos_Z);
        return true;
    }
}

/// <summary>
/// A way from one teleport to another: Service|OwnerTeleport|TargetTeleport|Fee, then up to five
/// restrictions as Restrict|Data_1|Data_2 (a restriction set to 1 limits the level to Data_1..Data_2).
/// </summary>
public class RefTeleportLink : ILoadable
{
    public byte Service;
    /// <summary>
    /// The two ends of the link; a link that lacks either one is rejected by Load.
    /// </summary>
    public uint OwnerTeleport, TargetTeleport;
    public int Fee;
    public byte Restrict1, Restrict2, Restrict3, Restrict4, Restrict5;
    /// <summary>
    /// Each DataN_1/DataN_2 pair goes with RestrictN. For example, Restrict1 = 1, Data1_1 = 20 and
    /// Data1_2 = 40 limit the link to levels 20 through 40.
    /// </summary>
    public int Data1_1, Data1_2, Data2_1, Data2_2, Data3_1, Data3_2, Data4_1, Data4_2, Data5_1, Data5_2;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.TeleportLink.OwnerTeleport, out OwnerTeleport) || !parser.Read(F.TeleportLink.TargetTeleport, out TargetTeleport)) return false;
        // Fee and all five restrictions are optional; a failed read does not reject the link.
        parser.Read(F.TeleportLink.Fee, out Fee);
        parser.Read(F.TeleportLink.Restrict1, out Restrict1);
        parser.Read(F.TeleportLink.Data1_1, out Data1_1);
        parser.Read(F.TeleportLink.Data1_2, out Data1_2);
        parser.Read(F.TeleportLink.Restrict2, out Restrict2);
        parser.Read(F.TeleportLink.Data2_1, out Data2_1);
        parser.Read(F.TeleportLink.Data2_2, out Data2_2);
        parser.Read(F.TeleportLink.Restrict3, out Restrict3);
        parser.Read(F.TeleportLink.Data3_1, out Data3_1);
        parser.Read(F.TeleportLink.Data3_2, out Data3_2);
        parser.Read(F.TeleportLink.Restrict4, out Restrict4);
        parser.Read(F.TeleportLink.Data4_1, out Data4_1);
        parser.Read(F.TeleportLink.Data4_2, out Data4_2);
        parser.Read(F.TeleportLink.Restrict5, out Restrict5);
        parser.Read(F.TeleportLink.Data5_1, out Data5_1);
        parser.Read(F.TeleportLink.Data5_2, out Data5_2);
        return true;
    }
}
