/*
 * Keeps the character inventory merged and sorted using lock-guarded state flags. One subscribed
 * event runs the sort check and also arms merging when selling is enabled; the other only retries
 * merging. _try marks that partial stacks may still be merged, _storebuying marks that a sort or a
 * busy inventory is being waited on, and _selling marks the sort step finished until LoadState
 * clears it. RegisterHandlers must run before any other member, since _lock is null until then and
 * locking on null throws.
 */
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Inventory.Subscriber
{
    internal static class InventoryAutoSort
    {
        private static object _lock;
        private static bool _try;
        private static bool _selling;
        private static bool _storebuying;

        public static void RegisterHandlers()
        {
            _lock = new object();

            EventHandler.Subscribe("vBot.Inventory.StartSelling", OnUpdate);
            EventHandler.Subscribe("vBot.Inventory.StartBuyback", OnTick);
        }

        /// <summary>
        /// Drops any pending merge request; called whenever the config switch that governs merging
        /// or selling is off.
        /// </summary>
        public static void ExecuteWithLock()
        {
            lock (_lock)
                _try = false;
        }

        public static void LoadState()
        {
            _selling = false;
            _storebuying = false;
        }

        private static void OnTick()
        {
            MergeItems();
        }

        private static void OnUpdate()
        {
            if (!PlayerConfig.Get<bool>("vBot.Inventory.Sell.Enabled"))
            {
                ExecuteWithLock();
            }
            else
            {
                lock (_lock)
                    _try = true;
                MergeItems();
            }

            if (!PlayerConfig.Get<bool>("vBot.Inventory.Sell.Enabled"))
            {
                _storebuying = false;
                _selling = false;
                return;
            }

            // Once the sort step has finished, nothing more happens here until LoadState resets
            // _selling.
            if (_selling)
                return;

            lock (_lock)
            {
                Player playerObject = PlayerManager.Get();

                if (playerObject is null)
                    return;

                CharacterInventory Inventory = Character.Get(playerObject);

                if (Inventory is null)
                    return;

                // A sort was requested or the inventory was busy on an earlier call; once it is
                // idle again the step counts as done without checking the order a second time.
                if (_storebuying && !Inventory.IsBusy)
                {
                    _storebuying = false;
                    _selling = true;
                    return;
                }

                if (Inventory.IsBusy)
                {
                    _storebuying = true;
                    return;
                }

                var items = Inventory.GetInventoryItems().ToList();

                if (items.Count == 0)
                {
                    _selling = true;
                    return;
                }

                // The SkipEmptySlots setting picks the order: false sorts by TypeID1 to TypeID4
                // descending, true ascending, and the same flag is passed to Sort.
                var ascending = PlayerConfig.Get<bool>("vBot.Inventory.Sell.SkipEmptySlots");
                List<InventoryItem> sortedItems;

                if (!ascending)
                {
                    sortedItems = items
                        .OrderByDescending(i => i.RefItem.TypeID1)
                        .ThenByDescending(i => i.RefItem.TypeID2)
                        .ThenByDescending(i => i.RefItem.TypeID3)
                        .ThenByDescending(i => i.RefItem.TypeID4)
                        .ToList();
                }
                else
                {
                    sortedItems = items
                        .OrderBy(i => i.RefItem.TypeID1)
                        .ThenBy(i => i.RefItem.TypeID2)
                        .ThenBy(i => i.RefItem.TypeID3)
                        .ThenBy(i => i.RefItem.TypeID4)
                        .ToList();
                }

                // Items in sorted order must occupy consecutive slots from FirstSlot; e.g. with
                // FirstSlot 13 and items at 13, 14 and 16, the third expects 15, so a sort is
                // needed.
                var needsSort = false;
                var expectedSlot = CharacterInventory.FirstSlot;

                foreach (var item in sortedItems)
                {
                    if (item.Slot != expectedSlot)
                    {
                        needsSort = true;
                        break;
                    }

                    expectedSlot++;
                }

                if (needsSort)
                {
                    _storebuying = true;
                    Inventory.Sort(ascending);
                    return;
                }

                _selling = true;
            }
        }

        private static void MergeItems()
        {
            // Merging depends on the StoreBuyback switch; when it is off, any pending merge
            // request is dropped.
            if (!PlayerConfig.Get<bool>("vBot.Inventory.StoreBuyback.Enabled"))
            {
                ExecuteWithLock();
                return;
            }

            lock (_lock)
            {
                if (!_try)
                    return;

                Player playerObject = PlayerManager.Get();

                if (playerObject is null)
                    return;

                CharacterInventory Inventory = Character.Get(playerObject);

                if (Inventory is null)
                    return;

                // While the player or inventory is busy or locked, _try stays set, so a later call
                // retries.
                if (playerObject.IsBusy || Inventory.IsLocked || Inventory.IsBusy)
                    return;

                if (!CanMerge(Inventory))
                {
                    _try = false;
                    return;
                }

                Inventory.MergeStacks();
                // Recomputed after merging so later calls keep merging while mergeable stacks
                // remain.
                _try = CanMerge(Inventory);
            }
        }

        private static bool CanMerge(CharacterInventory inventory)
        {
            // Counts only items at FirstSlot or above with a stackable, not-full RefItem; merging
            // is possible when two such stacks share an ItemId. E.g. stacks of 30 and 50 with
            // MaxStack 50 leave one candidate, so false.
            return inventory
                .Where(i => i.Slot > CharacterInventory.FirstSlot - 1 && i.RefItem is not null && i.RefItem.IsStackable && i.RefItem.MaxStack > i.StackCount)
                .GroupBy(i => i.ItemId)
                .Any(g => g.Count() >= 2);
        }
    }
}
