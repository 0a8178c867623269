namespace vBot.Trade.Components.Scripting;

/// <summary>What SellInventoryItems did: sold stacks and pieces, skipped goods, and the coins reported on low coins.</summary>
internal sealed class SlotInfo
{
    public int Deficit { get; set; }
    public int Quantity { get; set; }
    public int Slot { get; set; }
    public bool Found { get; set; }
    public ulong Id { get; set; }
}

/// <summary>What PurchaseItems did (see PurchaseItem for the meaning of each flag).</summary>
internal sealed class ItemInfo
{
    public bool IsFull { get; set; }
    public ulong ItemId { get; set; }
    public bool IsEquipped { get; set; }
    public int Count { get; set; }
    public bool Exists { get; set; }
}
