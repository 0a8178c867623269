using vBot.Alchemy.Bot;
using vBot.Alchemy.Bundle.Enhance;
using vBot.Alchemy.Queue;
using vBot.Alchemy.Views.Settings;
using vBot.Core;
using vBot.Core.Client;
using vBot.Core.Client.ReferenceObjects;
using vBot.Core.Objects;
using vBot.Core.Objects.Item;

// Item and reference-data members the part's files call that the core does not hold, as
// extensions, and the helpers of the multi-add window (AddMultiWindow).

namespace vBot.Alchemy
{
    internal static class AlchemyItemExtensions
    {
        /// <summary>The attribute groups an item carries: weapons, shields, armour and accessories have their own sets.</summary>
        internal static IEnumerable<ItemAttributeGroup> GetAttributeGroups(this RefObjItem item)
        {
            if (item == null || !item.IsEquip)
                return null;
            if (item.IsWeapon)
                return new[] { ItemAttributeGroup.Durability, ItemAttributeGroup.PhysicalSpecialize, ItemAttributeGroup.MagicalSpecialize, ItemAttributeGroup.HitRatio, ItemAttributeGroup.PhysicalDamage, ItemAttributeGroup.MagicalDamage, ItemAttributeGroup.Critical };
            if (item.IsShield)
                return new[] { ItemAttributeGroup.Durability, ItemAttributeGroup.PhysicalSpecialize, ItemAttributeGroup.MagicalSpecialize, ItemAttributeGroup.BlockRatio, ItemAttributeGroup.PhysicalDefense, ItemAttributeGroup.MagicalDefense };
            if (item.IsAccessory)
                return new[] { ItemAttributeGroup.PhysicalAbsorbRatio, ItemAttributeGroup.MagicalAbsorbRatio };
            return new[] { ItemAttributeGroup.Durability, ItemAttributeGroup.PhysicalSpecialize, ItemAttributeGroup.MagicalSpecialize, ItemAttributeGroup.PhysicalDefense, ItemAttributeGroup.MagicalDefense, ItemAttributeGroup.EvasionRatio };
        }

        /// <summary>An attribute's value: five bits per slot, in the order of the item's groups.</summary>
        internal static byte GetValue(this ItemAttributesInfo info, int slot) => slot < 0 ? (byte)0 : (byte)((info.Value >> (slot * 5)) & 0x1F);

        internal static byte GetMinDepotTier(this ItemAttributesInfo info, byte slot) => info.GetValue(slot);

        /// <summary>The group's slot on the item.</summary>
        internal static byte GetDepotCategory(this ItemAttributeGroup group, uint itemId) =>
            (byte)Math.Max(0, Game.ReferenceManager?.GetRefItem(itemId)?.GetAttributeGroups()?.ToList().IndexOf(group) ?? 0);

        internal static ItemAttributesInfo GetAttributesInfo(this InventoryItem item) => item.AttributeMagicOption;

        /// <summary>Magic stones of the option group in the player's inventory (the stone's code name names its group).</summary>
        internal static IEnumerable<InventoryItem> GetMagicStones(this InventoryItem item, string group) =>
            Game.Player?.Inventory.GetItems(i => i.Record?.CodeName != null && i.Record.CodeName.IndexOf("MAGICSTONE", StringComparison.OrdinalIgnoreCase) >= 0
                && group != null && i.Record.CodeName.IndexOf(group.Replace("MAGIC_GROUP_", ""), StringComparison.OrdinalIgnoreCase) >= 0) ?? new List<InventoryItem>();

        internal static string GetDisplayName(this RefMagicOpt option) => option.Group;

        internal static string GetTranslatedName(this RefObjItem item, bool rarity) => item.GetName(rarity);

        internal static string GetName(this RefObjCommon item, bool rarity) => item.GetRealName(rarity);

        internal static string GetNameById(this uint id, bool rarity) => Game.ReferenceManager?.GetRefItem(id)?.GetName(rarity) ?? id.ToString();

        /// <summary>Weapons and armour can be dismantled.</summary>
        internal static bool IsDismantleable(this RefObjItem item) => item.IsEquip;

        // Weapon kinds by TypeID4: swords 2, 7, 8; axe 9; dagger 13; rod (club) 15.
        internal static bool IsSword(this RefObjItem item) => item.IsWeapon && (item.TypeID4 == 2 || item.TypeID4 == 7 || item.TypeID4 == 8);

        internal static bool IsAxe(this RefObjItem item) => item.IsWeapon && item.TypeID4 == 9;

        internal static bool IsClub(this RefObjItem item) => item.IsWeapon && item.TypeID4 == 15;

        internal static bool IsDagger(this RefObjItem item) => item.IsWeapon && item.TypeID4 == 13;
    }

    /// <summary>The attribute page's item queries.</summary>
    internal static class Tools
    {
        internal static bool IsNotAnEquipment(InventoryItem item) => item.Record == null || !item.Record.IsEquip;

        internal static RefObjItem GetEquipmentInfo(InventoryItem item) => item.Record;

        internal static IEnumerable<ItemAttributeGroup> GetEquipmentAttributes(RefObjItem item) => item.GetAttributeGroups();

        /// <summary>Attribute stones in the inventory (the stone's code name names its group).</summary>
        internal static IEnumerable<InventoryItem> GetEquipmentsFeaturingAttribute(InventoryItem item, ItemAttributeGroup group) =>
            Game.Player?.Inventory.GetItems(i => i.Record?.CodeName != null && i.Record.CodeName.IndexOf("ATTRSTONE", StringComparison.OrdinalIgnoreCase) >= 0
                && i.Record.CodeName.IndexOf(group.ToString(), StringComparison.OrdinalIgnoreCase) >= 0) ?? new List<InventoryItem>();
    }

    // AddMultiWindow's helpers.
    internal static class os { internal static bool ert(RefObjItem item) => item != null && item.IsEquip; }
    internal static class mh { internal static IEnumerable<InventoryItem> enb() => Game.Player?.Inventory.GetItems(i => i.Slot >= CharacterInventory.FirstBagSlot && (i.Record?.IsStackable ?? false)) ?? new List<InventoryItem>(); }
    internal static class mk { internal static Func<InventoryItem, bool> enh(InventoryItem item) => i => i.Slot >= CharacterInventory.FirstBagSlot && i.ItemId != item.ItemId; }
    internal static class ml { internal static IEnumerable<InventoryItem> enj(Func<InventoryItem, bool> filter) => Game.Player?.Inventory.GetItems(filter) ?? new List<InventoryItem>(); }
    /// <summary>Gives the entry its filter and builds its phases from it.</summary>
    internal static class AlchemyJobScheduler
    {
        internal static void enz(QueueItem queueItem, RecipeFilter filter)
        {
            queueItem.Filter = filter;
            queueItem.BuildPhases();
        }
    }

    internal static class og { internal static int eqz(string text) => int.TryParse(text, out var v) ? v : 0; }
}

namespace vBot.Alchemy
{
    /// <summary>Other names the part's files use for core members.</summary>
    internal static class CoreNames
    {
        extension(InventoryItem item)
        {
            /// <summary>The stack's amount.</summary>
            internal ushort Count => item.Amount;

            /// <summary>The item itself (read as item.Item.Id, the reference id).</summary>
            internal InventoryItem Item => item;

            internal ItemAttributesInfo AttributesInfo => item.AttributeMagicOption;
        }

        extension(LogCategory)
        {
            /// <summary>The view's action lines go to the Alchemy category.</summary>
            internal static LogCategory Action => LogCategory.Alchemy;
        }
    }
}

namespace vBot.Alchemy
{
    internal static class ItemQuery
    {
        internal static List<InventoryItem> Find(CharacterInventory inventory, TypeIdFilter filter) => inventory.GetItems(filter.Matches);
    }

    internal static class ItemFilterBuilder
    {
        internal static TypeIdFilter Build(byte t1, byte t2, byte t3, byte t4) => new(t1, t2, t3, t4);
    }

    internal static class ViewNames
    {
        extension(Player)
        {
            internal static CharacterInventory GetCharacterInventory(Player player) => player.Inventory;
        }

        extension(Views.Settings.AttributesSettingsView view)
        {
            /// <summary>The attribute page's pick (it writes each change to the session).</summary>
            internal Bundle.Attribute.AlchemyCandidate Bundle => BotSession.Current.Candidate;
        }
    }
}
