using vBot.Core.Client.ReferenceObjects;

namespace vBot.Core.Client;

/// <summary>The shop tab an NPC sells a good under (the index of its shop group among the NPC's); None when it does not sell it.</summary>
public enum ShopItemCategory : byte
{
    None = byte.MaxValue
}

public partial class ReferenceManager
{
    public ShopItemCategory GetShopGoodCategory(string npcCodeName, RefShopGood good) =>
        (ShopItemCategory)GameEditor.PK2.PK2Extension.GetNpcShopCode(npcCodeName, good);
}
