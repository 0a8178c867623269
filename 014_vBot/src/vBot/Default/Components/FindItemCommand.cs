/*
 * Script command that finds an item in the local player's inventory by the text of its arguments,
 * uses it, and logs the name of the item it used. A case-insensitive exact match on code name or
 * real name wins over a partial match. The command returns whatever the use call returns.
 */
namespace vBot.Default.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using vBot.Core;
    using vBot.Core.Components.Scripting;
    using vBot.Core.Objects;

    internal class FindItemCommand : IScriptCommand
    {
        public string Name => LocalizedStrings.cwo(17862);

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set => _isBusy = value;
        }

        public Dictionary<string, string> Arguments => new Dictionary<string, string>
        {
            { LocalizedStrings.cwo(17530), LocalizedStrings.cwo(17505) },
        };

        public bool Execute(string[] args = null)
        {
            // With no arguments there is nothing to search for, so it warns and fails before the
            // busy flag is set.
            if (args == null || args.Length == 0)
            {
                Log.Warn(LocalizedStrings.cwo(17445));
                return false;
            }

            try
            {
                IsBusy = true;

                var itemName = CommandArguments.JoinArgumentsFrom(args, 0);
                var item = FindItem(itemName);
                if (item == null)
                {
                    Log.Warn(LocalizedStrings.cwo(18377) + itemName + LocalizedStrings.cwo(18309));
                    return false;
                }

                var used = item.UseTo(0u);
                if (used)
                {
                    var record = item.Record;
                    // The name falls back from the real name to the code name to the text the user
                    // typed, so the log line always carries some name.
                    var displayName = (record == null ? null : record.GetRealName(false))
                                      ?? item.Record?.CodeName
                                      ?? itemName;

                    Log.Write((LogCategory)IntDecoder.cwu(14), LocalizedStrings.cwo(18310) + displayName + LocalizedStrings.cwo(18302));
                }

                return used;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;

        /// <summary>
        /// Returns null when there is no local player, no inventory, or the name is empty or
        /// blank.
        /// </summary>
        private static InventoryItem FindItem(string name)
        {
            var player = Game.Player;
            var inventory = player == null ? null : player.Inventory;

            if (inventory == null || string.IsNullOrWhiteSpace(name))
                return null;

            // Only items with a record are kept. The list is built once, so both passes below scan
            // the same snapshot in the same order.
            var items = inventory.GetItems(m => m.Record != null).ToList();

            var exactMatch = items.FirstOrDefault(m =>
                string.Equals(m.Record.CodeName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(m.Record.GetRealName(false), name, StringComparison.OrdinalIgnoreCase));

            if (exactMatch != null)
                return exactMatch;

            // This partial pass returns the first item, in inventory order, whose code name or
            // real name contains the text. For example, 'herb' picks an item named 'Herb' in the
            // exact pass even when 'Herbal Tea' comes earlier, and reaches 'Herbal Tea' here only
            // when there is no exact match.
            return items.FirstOrDefault(m =>
            {
                if (m.Record.CodeName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

                var realName = m.Record.GetRealName(false);
                var index = realName == null ? -1 : realName.IndexOf(name, StringComparison.OrdinalIgnoreCase);
                return index >= 0;
            });
        }
    }
}
