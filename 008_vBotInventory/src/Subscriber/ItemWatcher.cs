/*
 * Refills configured supply items on each tick while the bot stands exactly at its area position.
 * Every name in the ResupplyItems config list that is found in the inventory without a full stack
 * is logged and passed to DialogExtension.ResupplyItem. A false result puts the name in
 * _resupplyCache, and it is skipped on following ticks until the cache clears.
 */
using System;
using System.Collections.Generic;
using vBot.Core;
using vBot.Core.Objects;

namespace vBot.Inventory.Subscriber
{
    internal class ItemWatcher
    {
        private static readonly List<string> _resupplyCache = new();
        private static long _last;

        public static void RegisterWatcher()
        {
            EventHandler.Subscribe("vBot.Inventory.ResupplyItems", OnTick);
        }

        private static void OnTick()
        {
            // Elapsed time is measured from the previous tick, so the cache clears only after a
            // gap of 3 seconds or more; _last starts at 0, which makes the first tick clear it.
            var laps = (long)(DateTime.Now - new DateTime(_last)).TotalSeconds;
            if (laps >= 3)
                _resupplyCache.Clear();
            _last = DateTime.Now.Ticks;

            if (!Kernel.Bot.Running || Kernel.Bot.Botbase.Area.Position.Region == 0)
                return;

            Area area = Kernel.Bot.Botbase.Area;
            if (area.Position.DistanceToPlayer() > 0)
                return;

            var items = PlayerConfig.GetArray<string>("vBot.Inventory.ResupplyItems");
            for (var i = 0; i < items.Length; i++)
            {
                var item = items[i];
                if (_resupplyCache.ContainsIgnoreCase(item))
                    continue;

                var inv = Character.Get(PlayerManager.Get());
                var itemInv = inv.FindItemByName(item);
                if (itemInv is not null)
                {
                    if (!itemInv.HasFullStack)
                    {
                        Log.Write(LogCategory.Resupply, ResManItem.ResupplyItem(itemInv.RefItem.GetName(false)));
                        if (!DialogExtension.ResupplyItem(itemInv, 50))
                        {
                            _resupplyCache.Add(item);
                            Ui.Ui.LogSetButtons.LogForm(ResManItem.ResupplyItemBought(itemInv.RefItem.GetName(false)));
                        }
                    }
                }
            }
        }
    }
}
