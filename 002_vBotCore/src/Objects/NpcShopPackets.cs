using vBot.Core.Components;
using vBot.Core.Network.Handler.Agent.Shop;
using vBot.Core.Objects.Spawn;

namespace vBot.Core.Objects;

/// <summary>
/// The shop requests of the shop dialog, on the selected NPC: its store is opened first when it is
/// not open (NPCShop.Open), then the request goes out and its answer is awaited (NPCShop).
/// </summary>
public static class NpcShopPackets
{
    public static CharacterInventory GetInventory() => Game.Player?.Inventory;

    public static ShopOperationResult Buy(byte tab, byte slot, ushort amount) =>
        OpenSelected() ? NPCShop.Buy(tab, slot, amount) : new ShopOperationResult(ShopOperationOutcome.NotSupported);

    /// <summary>Sells the whole stack to the NPC (null: the selected one).</summary>
    public static ShopOperationResult Sell(InventoryItem item, uint? npcUniqueId) =>
        OpenSelected() ? NPCShop.Sell(item, 0, npcUniqueId ?? 0) : new ShopOperationResult(ShopOperationOutcome.NotSupported);

    /// <summary>Sells every whole bag stack of an item the NPC's shop deals in; the number of stacks sold.</summary>
    public static int SellGoldMaxAmount(string npcCodeName)
    {
        if (!OpenSelected())
            return 0;
        var traded = NPCShop.GetGoods(NPCShop.Npc).Select(NPCShop.GetItem).Where(i => i != null).Select(i => i.ID).ToList();
        var items = GetInventory()?.GetItems(i => traded.Contains(i.ItemId)) ?? new List<InventoryItem>();
        return items.Count(item => NPCShop.Sell(item).Succeeded);
    }

    private static bool OpenSelected() => NPCShop.IsShopOpen || NPCShop.Open(Game.SelectedEntity as SpawnedNpc);
}

/// <summary>The inventory the shop dialog lists; an empty one out of game.</summary>
public static class InventoryContainerHelper
{
    public static CharacterInventory Get(CharacterInventory inventory) => inventory ?? new CharacterInventory();

    /// <summary>Asks the server to move amount pieces of a stack onto a free slot; false when the source is empty.</summary>
    public static bool SplitItem(this CharacterInventory inventory, byte sourceSlot, byte freeSlot, ushort amount) =>
        inventory.GetItemBySlot(freeSlot) == null && inventory.MoveItem(sourceSlot, freeSlot, amount);
}
