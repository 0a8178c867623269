using System;
using System.Collections.Generic;
using System.Linq;
using vBot.Core;
using vBot.Core.Event;
using vBot.Core.Network;
using vBot.Core.Network.Handler.Agent.Shop;
using vBot.Core.Network.Protocol;
using vBot.Core.Objects;
using vBot.Core.Objects.Spawn;
using vBot.Core.Plugins;

// The inventory part's helpers under other names: each forwards to what it stands for, or has the
// plainest body its callers need. NumberTable and ResManItem are stand-ins for hidden tables: they
// hand back a value made from the id alone (the id as the number, the resource's name as text).

namespace vBot.Inventory.Views
{
    internal static class NumberTable { internal static int awx(int id) => id; }
}

namespace vBot.Inventory.Subscriber
{
    /// <summary>Subscriptions to the core's named events.</summary>
    internal static class EventHandler
    {
        public static void Subscribe(string name, Delegate handler) => EventManager.SubscribeEvent(name, handler);
    }

    internal static class BotbaseExtensions
    {
        extension(IBotbase botbase)
        {
            /// <summary>
            /// The botbase's own Area where it has one (the default botbase's resurrection area),
            /// else the training area saved under vBot.Area.*.
            /// </summary>
            public Area Area => botbase?.GetType().GetProperty(nameof(Area))?.GetValue(botbase) as Area ?? new Area
            {
                Position = new Position(new vBot.Core.Objects.Region(PlayerConfig.Get<ushort>("vBot.Area.Region")), PlayerConfig.Get<float>("vBot.Area.X"), PlayerConfig.Get<float>("vBot.Area.Y"), PlayerConfig.Get<float>("vBot.Area.Z")),
                Radius = PlayerConfig.Get<int>("vBot.Area.Radius")
            };
        }
    }

    internal static class PlayerManager { public static Player Get() => Game.Player; }

    internal static class Character { public static CharacterInventory Get(Player player) => player?.Inventory; }

    internal static class InventoryHandlerCache
    {
        /// <summary>Equips the item in this slot.</summary>
        public static void StartEquip(byte slot) => Game.Player?.Inventory.GetItemAt(slot)?.Equip();

        /// <summary>Moves the item into this equipment slot.</summary>
        public static void StartEquip(InventoryItem item, byte slot) => item.Equip(true, slot);
    }

    internal static class StringListExtensions
    {
        public static bool ContainsIgnoreCase(this List<string> list, string value) => list.Any(s => string.Equals(s, value, StringComparison.OrdinalIgnoreCase));
    }

    internal static class ResManItem
    {
        public static string ResupplyItem(string name) => nameof(ResupplyItem);
        public static string ResupplyItemBought(string name) => nameof(ResupplyItemBought);
    }

    internal static class DialogExtension
    {
        /// <summary>
        /// Buys the item up to a full stack, at most maxAmount, from the shop of the selected NPC:
        /// opens its store, then buys the good (its tab and slot from the NPC's reference shop) and
        /// waits for the answer. False when no NPC with a shop selling the item is selected, the stack
        /// is full or the server refuses.
        /// </summary>
        public static bool ResupplyItem(InventoryItem item, int maxAmount)
        {
            var npc = Game.SelectedEntity as SpawnedNpc;
            var record = item.Record;
            var good = NPCShop.GetGoods(npc).FirstOrDefault(g => NPCShop.GetItem(g)?.ID == record?.ID);
            var amount = (ushort)Math.Min(maxAmount, (record?.MaxStack ?? 0) - item.Amount);
            if (good == null || amount <= 0 || !NPCShop.Open(npc))
                return false;
            var tab = GameEditor.PK2.PK2Extension.GetNpcShopCode(npc.Record?.CodeName, good);
            return tab != byte.MaxValue && NPCShop.Buy(tab, good.SlotIndex, amount, npc.UniqueId).Succeeded;
        }
    }
}

namespace vBot.Inventory.Ui
{
    internal static class Ui
    {
        internal static class LogSetButtons
        {
            public static void LogForm(string message) => Log.Notify(LogCategory.Inventory, message);
        }
    }
}
