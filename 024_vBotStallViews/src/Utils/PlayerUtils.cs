using System.Drawing;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;

namespace vBot.Stall.Utils;

/// <summary>The character in the world, as the stall panel asks for it.</summary>
internal static class PlayerUtils
{
    public static Player LocalPlayer => Game.Player;

    public static bool IsConnected() => Game.Player != null;
}

internal static class StallItemExtensions
{
    public static RefObjItem TryGetRefObjItem(this InventoryItem item) => item?.Record;

    public static RefObjItem GetRefObjItem(this InventoryItem item) => item.Record;

    public static string GetIdName(this RefObjItem item, bool displayRarity) => item?.GetRealName(displayRarity) ?? string.Empty;

    public static InventoryItem TryGetItem(this CharacterInventory inventory, byte slot) => inventory.GetItemBySlot(slot);

    /// <summary>The item's icon from the client's files (RefObjItem.GetIcon).</summary>
    public static Image GetTexturedImage(this RefObjItem item) => item?.GetIcon();
}
