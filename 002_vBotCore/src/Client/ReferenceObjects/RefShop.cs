/*
 * Holds three linked kinds of shop reference rows. A shop group ties to an NPC by code name. A
 * good ties a group code name to a package code name at a slot. A package ties a package code name
 * to an item code name. Each Load rejects rows with a missing or zero Service. RefShopGroup also
 * needs every column and is keyed by ID, while goods and packages have no key. RefItem resolves
 * the package's item through the reference manager and gives null when no manager exists.
 */
using F = vBot.Core.Client.ReferenceObjectFields;

namespace vBot.Core.Client.ReferenceObjects;

/// <summary>
/// The shop an NPC keeps: Service|ID|CodeName|NPCCodeName.
/// </summary>
public class RefShopGroup : IKeyedLoadable<uint>
{
    public byte Service;
    public uint ID;
    public string CodeName;
    public string NPCCodeName;

    public uint PrimaryKey => ID;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        // The && chain stops at the first column that fails to read, so the later fields stay
        // unread and the row is rejected.
        return parser.Read(F.Database.ID, out ID) && parser.Read(F.Database.CodeName, out CodeName) && parser.Read(F.Shop.NPCCodeName, out NPCCodeName);
    }
}

/// <summary>
/// One good of a shop: Service|GroupCodeName|PackageItemCodeName|SlotIndex.
/// </summary>
public class RefShopGood : ILoadable
{
    public byte Service;
    public string RefShopGroupCodeName;
    public string RefPackageItemCodeName;
    public byte SlotIndex;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        if (!parser.Read(F.Shop.GroupCodeName, out RefShopGroupCodeName) || !parser.Read(F.Shop.PackageItemCodeName, out RefPackageItemCodeName)) return false;
        // SlotIndex is optional; a good is kept even when this read fails.
        parser.Read(F.Shop.SlotIndex, out SlotIndex);
        return true;
    }
}

/// <summary>
/// The package a shop sells an item in: Service|CodeName|RefItemCodeName.
/// </summary>
public class RefPackageItemScrap : ILoadable
{
    public byte Service;
    public string CodeName;
    public string RefItemCodeName;

    public bool Load(ReferenceParser parser)
    {
        if (!parser.Read(F.General.Service, out Service) || Service == 0) return false;
        return parser.Read(F.Database.CodeName, out CodeName) && parser.Read(F.Shop.RefItemCodeName, out RefItemCodeName);
    }

    public RefObjItem RefItem() => ReferenceManager.ReferenceManagerInstance?.GetRefItem(RefItemCodeName);

    /// <summary>
    /// Gives the same result as RefItem.
    /// </summary>
    public RefObjItem RefObjItem() => RefItem();
}
