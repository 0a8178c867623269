using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Scripting.API;

/// <summary>
/// Inventory management helpers for vSDK scripts.
/// </summary>
public static class Inventory
{
    /// <summary>
    /// This is null when there is no player, and every member then returns an empty or default
    /// value instead of throwing.
    /// </summary>
    private static CharacterInventory PlayerInventory => Game.Player?.Inventory;

    /// <summary>
    /// Inventory capacity (max slots).
    /// </summary>
    public static int Capacity => PlayerInventory?.Capacity ?? 0;

    /// <summary>
    /// Number of free inventory slots.
    /// </summary>
    public static int FreeSlots => PlayerInventory?.FreeSlots ?? 0;

    /// <summary>
    /// True if inventory is full.
    /// </summary>
    public static bool IsFull => PlayerInventory?.Full ?? false;

    /// <summary>
    /// True if inventory is currently sorting.
    /// </summary>
    public static bool IsSorting => PlayerInventory?.IsSorting ?? false;

    /// <summary>
    /// Get item at slot.
    /// </summary>
    public static ItemInfo GetItemAt(int slot)
    {
        // The slot is cast to byte and wraps outside 0–255: 256 becomes slot 0 and -1 becomes 255.
        var item = PlayerInventory?.GetItemAt((byte)slot);
        return item == null ? null : new ItemInfo(item);
    }

    /// <summary>
    /// Get all items in inventory.
    /// </summary>
    public static List<ItemInfo> GetAllItems()
    {
        // Only normal-part items are returned; equipped ones come from GetEquippedItems.
        var items = PlayerInventory?.GetNormalPartItems();
        if (items == null) return new List<ItemInfo>();

        return items.Select(i => new ItemInfo(i)).ToList();
    }

    /// <summary>
    /// Get equipped items.
    /// </summary>
    public static List<ItemInfo> GetEquippedItems()
    {
        var items = PlayerInventory?.GetEquippedPartItems();
        if (items == null) return new List<ItemInfo>();

        return items.Select(i => new ItemInfo(i)).ToList();
    }

    /// <summary>
    /// Find items by name.
    /// </summary>
    public static List<ItemInfo> FindItemsByName(string name)
    {
        if (PlayerInventory == null) return new List<ItemInfo>();

        // This is a case-insensitive substring match, so "potion" also matches longer names that
        // contain it. name must not be null, since Contains throws on a null argument.
        return PlayerInventory.GetNormalPartItems()
            .Where(i => i.Record?.GetRealName(false)?.Contains(name, System.StringComparison.OrdinalIgnoreCase) == true)
            .Select(i => new ItemInfo(i))
            .ToList();
    }

    /// <summary>
    /// Find first item matching name.
    /// </summary>
    public static ItemInfo FindItem(string name)
    {
        return FindItemsByName(name).FirstOrDefault();
    }

    /// <summary>
    /// Count items with specific name.
    /// </summary>
    public static int CountItems(string name)
    {
        if (PlayerInventory == null) return 0;

        // Stack amounts are summed rather than entries, so stacks of 50 and 20 give 70.
        return PlayerInventory.GetNormalPartItems()
            .Where(i => i.Record?.GetRealName(false)?.Contains(name, System.StringComparison.OrdinalIgnoreCase) == true)
            .Sum(i => i.Amount);
    }

    /// <summary>
    /// Find item by type IDs (TypeID1, TypeID2, TypeID3, TypeID4).
    /// Pass 0 to skip matching that TypeID.
    /// </summary>
    public static ItemInfo FindItemByType(byte typeId1, byte typeId2, byte typeId3 = 0, byte typeId4 = 0)
    {
        if (PlayerInventory == null) return null;

        // TypeID1 and TypeID2 are always compared, even when 0; only the last two treat 0 as
        // "any". Items without a Record never match.
        var item = PlayerInventory.GetNormalPartItems()
            .FirstOrDefault(i =>
                i.Record?.TypeID1 == typeId1 &&
                i.Record?.TypeID2 == typeId2 &&
                (typeId3 == 0 || i.Record?.TypeID3 == typeId3) &&
                (typeId4 == 0 || i.Record?.TypeID4 == typeId4));

        return item == null ? null : new ItemInfo(item);
    }

    /// <summary>
    /// Use item at slot.
    /// </summary>
    public static bool UseItem(int slot)
    {
        var item = PlayerInventory?.GetItemAt((byte)slot);
        return item?.Use() ?? false;
    }

    /// <summary>
    /// Use item by name.
    /// </summary>
    public static bool UseItemByName(string name)
    {
        // The first substring match is used, which may not be the intended item when several names
        // share the text.
        var item = FindItem(name);
        return item != null && UseItem(item.Slot);
    }

    /// <summary>
    /// Move item between slots.
    /// </summary>
    public static bool MoveItem(int sourceSlot, int destSlot, int amount = 0)
    {
        // Casts wrap like GetItemAt, so an amount of 70000 becomes 4464. An amount of 0 is passed
        // through unchanged.
        return PlayerInventory?.MoveItem((byte)sourceSlot, (byte)destSlot, (ushort)amount) ?? false;
    }

    /// <summary>
    /// Sort inventory.
    /// </summary>
    public static void Sort()
    {
        PlayerInventory?.Sort();
    }

    /// <summary>
    /// Order inventory.
    /// </summary>
    public static void Order(bool ascending = true)
    {
        PlayerInventory?.Order(ascending);
    }
}

/// <summary>
/// Item information wrapper.
/// </summary>
public class ItemInfo
{
    /// <summary>
    /// Properties read the wrapped item on every access, so they show its current state rather than
    /// a snapshot.
    /// </summary>
    private readonly InventoryItem _item;

    internal ItemInfo(InventoryItem item)
    {
        _item = item;
    }

    public int Slot => _item.Slot;
    public string Name => _item.Record?.GetRealName(false) ?? "Unknown";
    public int Amount => _item.Amount;
    public int Durability => (int)_item.Durability;
    public string CodeName => _item.Record?.CodeName ?? "";

    // TypeID properties for identifying specific items
    public byte TypeId1 => _item.Record?.TypeID1 ?? 0;
    public byte TypeId2 => _item.Record?.TypeID2 ?? 0;
    public byte TypeId3 => _item.Record?.TypeID3 ?? 0;
    public byte TypeId4 => _item.Record?.TypeID4 ?? 0;

    public bool IsStackable => _item.Record?.IsStackable ?? false;
    public bool IsWeapon => _item.Record?.IsWeapon ?? false;
    public bool IsArmor => _item.Record?.IsArmor ?? false;
    public bool IsAccessory => _item.Record?.IsAccessory ?? false;

    public bool Use() => _item.Use();
    public bool Equip() => _item.Equip();

    public override string ToString() => $"[{Slot}] {Name} x{Amount}";
}
