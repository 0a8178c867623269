namespace vBot.Core.Objects;

/// <summary>An inventory item put up in the player's stall, at a price per piece.</summary>
public class StallItem
{
    public StallItem(InventoryItem item, byte stallSlot, ulong price, ushort quantity)
    {
        Item = item;
        StallSlot = stallSlot;
        Price = price;
        Quantity = quantity;
    }

    public InventoryItem Item { get; }

    /// <summary>The item's inventory slot.</summary>
    public byte Slot => Item.Slot;

    public byte StallSlot { get; set; }

    public ulong Price { get; set; }

    public ushort Quantity { get; set; }

    public string Name => Item.Record?.GetRealName() ?? Item.ItemId.ToString();
}
