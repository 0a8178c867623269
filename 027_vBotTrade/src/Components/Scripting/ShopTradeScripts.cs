/*
 * Drives vendor trading through the bot's dialog and reference data. BuyFromNpc opens a bionic's
 * shop dialog and switches the sales flag on. SellInventoryItems sells each inventory item that
 * the vendor's shop group lists, and PurchaseItems buys a named good, the restock list or the
 * vendor's first good, recording the outcome in an ItemInfo that BuildResultMessage turns into
 * text. Both trade methods look up the vendor and its shop group again on each call, so the shop
 * dialog must already be open. After each request, the code polls inventory counts through
 * WaitForInventoryItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Components;
using vBot.Core.Objects;
using vBot.Core.Objects.Cos;
using vBot.Core.Objects.Spawn;

namespace vBot.Trade.Components.Scripting;

/// <summary>
/// Provides static script functions for trading with vendor bionics: opening the shop dialog,
/// selling inventory items the vendor accepts and buying requested or restock items.
/// </summary>
internal static partial class ShopTradeScripts
{
    /// <summary>
    /// Selects the shop talk option of the given bionic and checks that the shop dialog is open.
    /// </summary>
    /// <param name="name">The name of the bionic to talk to.</param>
    /// <returns>true if the shop dialog is open; otherwise, false.</returns>
    public static bool BuyFromNpc(string name)
    {
        // Each failure path below calls SalesManager.Sell(false), so the sales flag is only left
        // on when the method returns true.
        if (!Bot.Dialog.TrySelectTalkOption(name, TalkOption.BionicSellingAllWeapons, true))
        {
            SalesManager.Sell(false);
            ChatOutput($"[{name}] not found");
            return false;
        }

        // The flag is raised before the vendor and dialog checks, which is why those checks must
        // turn it off again when they fail.
        SalesManager.Sell(true);

        if (FindBionic() == null)
        {
            ChatOutput("[SellItemName] Vendor not found");
            SalesManager.Sell(false);
            return false;
        }

        DialogState? dialogState = Bot.Dialog.GetState(GetCore(SelfPlayer()));

        if (dialogState == null || !dialogState.IsActive || dialogState.Action != TalkOption.BionicSellingAllWeapons)
        {
            ChatOutput("[SellItemName] Shop dialog not open");
            SalesManager.Sell(false);
            return false;
        }

        // Pauses one second after the dialog is confirmed, before the caller starts trading.
        Core.Utils.Wait(1000);
        return true;
    }

    /// <summary>
    /// Ends a trade session by calling SellAllItems for normal items, then clearing the sales flag
    /// that BuyFromNpc set.
    /// </summary>
    public static void ResetTradeState()
    {
        Core.Utils.SellAllItems(TalkOption.BionicSellingNormalItems);
        SalesManager.Sell(false);
    }

    /// <summary>
    /// Sells every inventory item the current vendor's shop group lists. Items it does not list are
    /// counted in Deficit. Each successful sale adds 1 to Quantity and the stack amount to Slot. A
    /// low-coin failure sets Found and stores the reported amount in Id. An empty result comes back
    /// when there is no target, an empty inventory or no shop group.
    /// </summary>
    public static SlotInfo SellInventoryItems()
    {
        SlotInfo result = new();

        if (FindTarget(SelfPlayer()) == null)
            return result;

        InventoryItemCollection inventory = FindTarget(SelfPlayer()).Inventory;
        // The inventory is copied to an array first, so sales made in the loop do not change the
        // sequence being walked.
        InventoryItem[] items = inventory.ToArray();
        if (items.Length == 0)
            return result;

        ReferenceManager referenceManager = Bot.ReferenceManager;
        SpawnedBionic? vendor = FindBionic();
        string? vendorCode = vendor?.RefObjCommon.CodeName;
        RefShopGroup? refShopGroup = referenceManager.GetShopGroup(vendorCode);

        if (refShopGroup == null)
        {
            ChatOutput("Could not get ref shop group for the current shopping dialog");
            return result;
        }

        List<RefShopGood> shopGoods = Bot.ReferenceManager.GetShopGoods(refShopGroup);

        foreach (InventoryItem inventoryItem in items)
        {
            // An item counts as accepted when some shop good's package item resolves to an object
            // whose ID equals the inventory item's ItemID.
            if (shopGoods.FirstOrDefault(x => ((RefObjCommon)Bot.ReferenceManager.GetPackageItem(x.RefPackageItemCodeName).RefObjItem()).ID == inventoryItem.ItemID) == null)
            {
                result.Deficit += 1;
                continue;
            }

            // Slot and amount are read before the sale, because the slot may be emptied or shrunk
            // by it.
            byte slot = inventoryItem.SlotIndex;
            ushort qty = inventoryItem.Amount;

            ShopOperationResult result2 = inventoryItem.SellItemToNPC(FindTarget(SelfPlayer()).UniqueID);
            if (result2.Success)
            {
                // Waits until the slot is empty or holds fewer than the old amount. For example, a
                // stack of 30 counts as gone once the slot reads 29 or less.
                WaitForInventoryItem(() => InventoryItem.FromSlotIndex(inventory, slot) is not InventoryItem remaining || remaining.Amount < qty);

                result.Quantity += 1;
                result.Slot += qty;
            }
            else if (result2.Outcome == ShopOperationOutcome.LowCoins)
            {
                result.Found = true;
                result.Id = result2.Amount;
                ChatOutput($"[{slot}] Failed to sell - coins: {result2.Amount}");
            }
            else
            {
                ChatOutput($"[{slot}] Failed to sell - out: {result2.Outcome}");
            }
        }

        return result;
    }

    /// <summary>
    /// The loop adds 97 to i and waits 97 ms per step, so retries works as a time budget in
    /// milliseconds. With 600, the condition is checked at i = 0, 97, …, 582 (seven waits), then
    /// once more after the loop.
    /// </summary>
    private static bool WaitForInventoryItem(Func<bool> condition, int retries = 600)
    {
        for (int i = 0; i < retries; i+=97)
        {
            if (condition())
                return true;

            Core.Utils.Wait(97);
        }

        return condition();
    }

    /// <summary>
    /// Buys the goods chosen by GetShoppingItems, one good at a time through PurchaseItem. It stops
    /// early when the inventory is full or a purchase sets IsFull (low coins).
    /// </summary>
    public static ItemInfo PurchaseItems(int amount, string? name = null)
    {
        var result = new ItemInfo();

        if (FindTarget(SelfPlayer()) == null)
            return result;

        SpawnedBionic? vendor = FindBionic();
        string? vendorCode = vendor?.RefObjCommon.CodeName;
        var refShopGroup = Bot.ReferenceManager.GetShopGroup(vendorCode);

        if (refShopGroup == null)
        {
            ChatOutput("Could not get ref shop group for the current shopping dialog");
            return result;
        }

        List<(RefShopGood, int)> shopGoods = GetShoppingItems(Bot.ReferenceManager.GetShopGoods(refShopGroup), name, amount);

        if (shopGoods.Count == 0)
        {
            ChatOutput("Could not get shopping items for the current shopping dialog");
            return result;
        }

        string name2 = (FindBionic() is SpawnedBionic shopFriend ? Describe(shopFriend.RefObjCommon, false) : null) ?? "Unknown Vendor";
        Log(LogCategory.Scripting, $"[ShopFriend|Enter|{name2}]");
        bool success = false;
        try
        {
            // Job cards are accepted automatically only while buying. The finally block turns this
            // off and logs the exit even if a purchase throws.
            Bot.Dialog.AutoAcceptJobCards = true;
            foreach (var (shopGood, quantity) in shopGoods)
            {
                // The flags are OR-ed together, so success is true if any good was already owned
                // in the wanted amount. That early return is the only path on which PurchaseItem
                // returns true.
                success |= PurchaseItem(vendorCode, shopGood, quantity, result);
                if (FindTarget(SelfPlayer()).Inventory.IsFull)
                {
                    break;
                }

                if (!result.IsFull)
                {
                    continue;
                }
                break;
            }
        }
        finally
        {
            Bot.Dialog.AutoAcceptJobCards = false;
            Log(LogCategory.Scripting, "[ShopFriend|Exit]");
        }

        // Exists is therefore true only when some good needed no buying, no buy request was sent
        // and nothing was counted as bought.
        result.Exists = success && !result.IsEquipped && result.Count == 0;
        return result;
    }

    /// <summary>
    /// Maps an ItemInfo to a message. A low-coin stop (IsFull) reports ItemId as the status and
    /// mentions a full inventory if there is one. No buy request at all (IsEquipped false) means
    /// nothing was bought. Anything else reads as success.
    /// </summary>
    public static string BuildResultMessage(ItemInfo? shoppingResult)
    {
        if (shoppingResult == null)
            return "Could not get a shopping result (===> bug???).";
        if (shoppingResult.IsFull)
        {
            JobTransport? transport = FindTarget(SelfPlayer());
            if (transport != null && transport.Inventory.IsFull)
            {
                return $"Failed to buy items. (Inventory full, Status: {shoppingResult.ItemId})";
            }
            return $"Failed to buy items. (Status: {shoppingResult.ItemId})";
        }

        if (!shoppingResult.IsEquipped)
            return "Nothing was bought.";
        return "Successfully bought items.";
    }


    /// <summary>
    /// Picks what to buy and how much. A name that matches a good's package code name gives that
    /// single good with amount. A name that matches nothing gives an empty list. With no name,
    /// valid restock entries the vendor sells are used, and a stored amount of 0 falls back to
    /// amount. If none qualify, the vendor's first good with amount is used.
    /// </summary>
    private static List<(RefShopGood, int)> GetShoppingItems(List<RefShopGood>? shopGoods, string? name, int amount)
    {
        if (shopGoods == null || shopGoods.Count == 0)
            return [];

        if (!string.IsNullOrEmpty(name))
        {
            var targetItem = shopGoods.FirstOrDefault(x => x.RefPackageItemCodeName == name);
            if (targetItem != null)
                return [(targetItem, amount)];

            ChatOutput($"[{name}] is not a vendor item, defaulting to inventory search and supply.");
            return [];
        }

        var shopRestockList = new List<(RefShopGood, int)>();
        var items = ItemRestockList.AsEnumerable();
        foreach (StoredItem storedItem in items)
        {
            if (!storedItem.IsValid
                || shopGoods.FirstOrDefault( x => x.RefPackageItemCodeName == storedItem.CodeName ) is not RefShopGood shopGoodForScrap)
                continue;
            
            shopRestockList.Add((shopGoodForScrap, storedItem.Amount > 0 ? storedItem.Amount : amount));
        }

        if (shopRestockList.Count > 0)
            return shopRestockList;

        var firstShopGood = shopGoods.FirstOrDefault();
        if (firstShopGood == null)
            return [];

        return [(firstShopGood, amount)];
    }

    /// <summary>
    /// Buys one good in stack-sized requests until the wanted quantity is owned or the inventory is
    /// full. A qty of 0 means no limit. It returns true only when enough is already owned, and
    /// false after any buying loop or when the good cannot be resolved.
    /// </summary>
    private static bool PurchaseItem(string? shopFriendCharacterCode, RefShopGood item, int qty, ItemInfo purchaseResult)
    {
        var category = Bot.ReferenceManager.GetShopGoodCategory(shopFriendCharacterCode, item);

        if (category == ShopItemCategory.None)
        {
            ChatOutput("Vendor doesn't offer this item at the moment, skipping");
            return false;
        }

        var refPackageItem = Bot.ReferenceManager.GetPackageItem(item.RefPackageItemCodeName);

        var refItem = refPackageItem?.RefItem();
        if (refItem == null)
        {
            ChatOutput("RefObjItem || RefPackageItemScrap was null, cannot buy.");
            return false;
        }

        InventoryItemCollection playerItems = FindTarget(SelfPlayer()).Inventory;

        int totalAmountBought = 0;
        byte costType = playerItems.GetCostType();
        int ownedAmount = playerItems.ItemCountTotal(refPackageItem.RefItemCodeName);
        int failedAttempts = 0;

        if (qty > 0 && ownedAmount >= qty)
        {
            LogDebug($"[{refPackageItem.RefItemCodeName}] wanted: {qty}, owned: {ownedAmount}, nothing to buy");
            return true;
        }

        while (!playerItems.IsFull && (ownedAmount < qty || qty == 0))
        {
            if (--costType < 0)
                break;

            // A maximum stack of 0 would request nothing and loop forever, so buying stops
            // instead.
            int maxStackSize = refPackageItem.RefObjItem().MaxStack;
            if (maxStackSize == 0)
                break;
            
            // Caps the last batch at what is still wanted. For example, qty 50, already owned 40
            // and a stack of 20 gives a request for 10.
            if (qty > 0 && ownedAmount + maxStackSize > qty)
                maxStackSize = qty - ownedAmount;

            int itemsBeforeBuy = playerItems.ItemCountTotal(refPackageItem.RefItemCodeName);
            ShopOperationResult buyResult = FindTarget(SelfPlayer()).BuyFromNPC(category, item.SlotIndex, (ushort)maxStackSize);
            
            // Any sent request marks the result as a buy attempt, whatever its outcome.
            purchaseResult.IsEquipped = true;

            if (buyResult.Outcome == ShopOperationOutcome.LowCoins)
            {
                purchaseResult.IsFull = true;
                purchaseResult.ItemId = buyResult.Amount;
                ChatOutput($"Low Metals, failed to buy. Only {buyResult.Amount} more metals are needed");
                break;
            }
            if (!buyResult.Success)
            {
                // Up to 8 failed requests in a row are tolerated, 5 ms apart. A request that shows
                // up in the inventory resets the count.
                failedAttempts += 1;
                if (failedAttempts >= 8)
                {
                    ChatOutput($"Failed to buy after {failedAttempts} attempts: {refPackageItem.RefItemCodeName}. No CostType worked?");
                    break;
                }
                Core.Utils.Wait(5);
                continue;
            }
            // The purchase counts as arriving once the total for this code name rises above its
            // count before the request.
            bool result = WaitForInventoryItem(() => playerItems.ItemCountTotal(refPackageItem.RefItemCodeName) > itemsBeforeBuy);
            int itemsAfterBuy = playerItems.ItemCountTotal(refPackageItem.RefItemCodeName);
            if (!result)
            {
                // When the inventory never updates, the requested amount is assumed bought, so
                // ownedAmount still advances and the loop can end.
                ChatOutput($"No inventory update after buying {maxStackSize}x {refPackageItem.RefItemCodeName}, counting it as bought");
                ownedAmount += maxStackSize;
                purchaseResult.Count += maxStackSize;
                totalAmountBought += maxStackSize;
                continue;
            }

            failedAttempts = 0;
            LogDebug($"Bought {itemsAfterBuy - itemsBeforeBuy}x {refPackageItem.RefItemCodeName}, total: {itemsAfterBuy}");
            // Count records the actual change in the inventory, while totalAmountBought adds the
            // requested size. ownedAmount is re-read so that the next cap uses the real total.
            purchaseResult.Count += itemsAfterBuy - itemsBeforeBuy;
            totalAmountBought += maxStackSize;
            ownedAmount = itemsAfterBuy;
        }
        return false;
    }

    
}
