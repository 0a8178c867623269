/*
 * Finds the inventory item that serves as the player's transport. It first looks for the item
 * whose ItemId equals the stored PlayerSettings.SerialNumber, then falls back to the first item
 * that IsCosTicket accepts. HasActiveTransport runs that search only when the player has no
 * JobTransport.
 */
using System;
using System.Linq;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;

namespace vBot.Trade.Components;

internal static class InventoryHelper
{
    public static InventoryItem FindTransportItem()
    {
        Player me = SelfPlayer.Get();
        // A null player or a null inventory returns null before any setting is read.
        CharacterInventory inventory = me?.Inventory;
        if (inventory == null)
            return null;

        uint itemId = PlayerSettings.SerialNumber;
        // A stored serial at or below the Constants.Get(0) threshold skips the direct lookup and
        // goes straight to the ticket search.
        if (itemId > (uint)Constants.Get(0))
        {
            InventoryItem item = SelfPlayer.Get().Inventory
                .GetItems(candidate => candidate.Record != null && candidate.ItemId == itemId)
                .FirstOrDefault();
            if (item != null)
                return item;
        }

        return SelfPlayer.Get().Inventory.GetItems(IsCosTicket).FirstOrDefault();
    }

    public static bool HasActiveTransport()
    {
        Player me = SelfPlayer.Get();
        JobTransport jobTransport = me?.JobTransport;

        if (jobTransport == null)
            return FindTransportItem() != null;

        return Constants.Get(2) != 0;
    }

    /// <summary>
    /// Accepts an item only when its record has Service equal to 1 and its CodeName contains
    /// "_COS_T_" in any letter case; a null record or a null code name fails.
    /// </summary>
    private static bool IsCosTicket(InventoryItem item)
    {
        if (item.Record != null && ((RefObjCommon)item.Record).Service == 1)
        {
            string codeName = ((RefObjCommon)item.Record).CodeName;
            return codeName != null && codeName.IndexOf("_COS_T_", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        return false;
    }
}
