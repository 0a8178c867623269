/*
 * Reacts to item-move events while the bot runs by re-equipping gear from slots stored in player
 * config. Only events with id 0 go on to be checked against the configured primary weapon. If the
 * moved slot is not that weapon, or the primary or secondary weapon config is missing or no longer
 * matches the item found, only the moved slot is re-equipped. When both weapons match, the
 * secondary is equipped with target 6 and, unless it is two-handed, the configured shield is moved
 * to slot 7.
 */
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Inventory.Subscriber
{
    internal static class EquipmentSlots
    {
        private const string PrimaryWeaponSlotConfigKey = "vBot.Inventory.PrimaryWeaponSlot";
        private const string PrimaryWeaponIdConfigKey = "vBot.Inventory.PrimaryWeaponId";
        private const string SecondaryWeaponSlotConfigKey = "vBot.Inventory.SecondaryWeaponSlot";
        private const string SecondaryWeaponIdConfigKey = "vBot.Inventory.SecondaryWeaponId";
        private const string MainShieldSlotConfigKey = "vBot.Inventory.MainShieldSlot";
        private const string MainShieldIdConfigKey = "vBot.Inventory.MainShieldId";

        public static void Register()
        {
            EventHandler.Subscribe("vBot.Inventory.ItemMove", (ItemMoveHandler));
        }

        private static void ItemMoveHandler(byte slot, uint id)
        {
            if (!Kernel.Bot.Running)
                return;

            if (id is not 0)
                return;

            var asType = PlayerConfig.Get<int>(PrimaryWeaponSlotConfigKey, -1);
            var primaryItemId = PlayerConfig.Get<uint>(PrimaryWeaponIdConfigKey, 0);

            // The -1 default can never equal a byte slot, so an unset primary slot always falls
            // through to re-equipping the moved slot; e.g. configured slot 13 and event slot 14
            // give StartEquip(14).
            if (asType != slot || primaryItemId is 0)
            {
                InventoryHandlerCache.StartEquip(slot);
                return;
            }

            var primaryItem = Character.Get(PlayerManager.Get()).GetItem(slot);
            // The slot must still hold the configured item id and be a weapon, so a different item
            // now in that slot is simply re-equipped where it is.
            if (primaryItem is null || primaryItem.ItemId != primaryItemId || !primaryItem.RefItem.IsWeapon)
            {
                InventoryHandlerCache.StartEquip(slot);
                return;
            }

            var secondaryAsType = PlayerConfig.Get<int>(SecondaryWeaponSlotConfigKey, -1);
            var secondaryItemId = PlayerConfig.Get<uint>(SecondaryWeaponIdConfigKey, 0);

            if (secondaryAsType < 0 || secondaryItemId is 0)
            {
                InventoryHandlerCache.StartEquip(slot);
                return;
            }

            var secondaryItem = Character.Get(PlayerManager.Get()).GetItem((byte)secondaryAsType);
            if (secondaryItem is null || secondaryItem.ItemId != secondaryItemId || !secondaryItem.RefItem.IsWeapon)
            {
                InventoryHandlerCache.StartEquip(slot);
                return;
            }

            InventoryHandlerCache.StartEquip(secondaryItem, 6);

            // Any nonzero TwoHanded value ends handling here, after the secondary has already been
            // sent to target 6.
            if (secondaryItem.RefItem.TwoHanded is not 0)
                return;

            var asType2 = PlayerConfig.Get<int>(MainShieldSlotConfigKey, -1);
            var shieldId = PlayerConfig.Get<uint>(MainShieldIdConfigKey, 0);

            if (asType2 < 0 || shieldId is 0)
                return;

            var shield = Character.Get(PlayerManager.Get()).GetItem((byte)asType2);
            if (shield is null || shield.ItemId != shieldId || !shield.RefItem.IsShield)
                return;

            if (shield.Slot != 7)
                InventoryHandlerCache.StartEquip(shield, 7);
        }
    }
}
