namespace vBot.Default.Components
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using vBot.Core;
    using vBot.Core.Components.Scripting;
    using vBot.Core.Objects;

    /// <summary>
    /// Script command that uses the first inventory item matching the given name and logs it on
    /// success.
    /// </summary>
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
            // A missing or empty argument list is logged and rejected before IsBusy is set.
            if (args == null || args.Length == 0)
            {
                Logger.dgq(LocalizedStrings.cwo(17445));
                return false;
            }

            try
            {
                IsBusy = true;

                var itemName = adc.ezc(args, 0);
                var item = FindItem(itemName);
                if (item == null)
                {
                    Logger.dgq(LocalizedStrings.cwo(18377) + itemName + LocalizedStrings.cwo(18309));
                    return false;
                }

                var used = adf.ezg(item, false, 0u);
                if (used)
                {
                    var record = adg.ezi(item);
                    // When the record is null, the CodeName lookup is null too, so the searched
                    // name is shown instead.
                    var displayName = (record == null ? null : aah.etm(record, false))
                                      ?? adg.ezi(item)?.CodeName
                                      ?? itemName;

                    ly.dqy((LogCategory)IntDecoder.cwu(14), LocalizedStrings.cwo(18310) + displayName + LocalizedStrings.cwo(18302));
                }

                // False when the use call fails; nothing is logged in that case.
                return used;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;

        /// <summary>
        /// Returns null when there is no local player, no inventory, or the name is rejected by
        /// TextValidator.dpi.
        /// </summary>
        private static InventoryItem FindItem(string name)
        {
            var player = LocalPlayerProvider.dfa();
            var inventory = player == null ? null : adi.ezm(player);

            if (inventory == null || TextValidator.dpi(name))
                return null;

            // Items without a record are dropped here, so the later adg.ezi calls always have a
            // record.
            var items = adj.ezo(inventory, m => adg.ezi(m) != null).ToList();

            // An exact case-insensitive match on CodeName or display name wins over any partial
            // match. For example, searching "potion" takes an item named "Potion" even if "Large
            // Potion" comes first.
            var exactMatch = items.FirstOrDefault(m =>
                string.Equals(adg.ezi(m).CodeName, name, StringComparison.OrdinalIgnoreCase)
                || string.Equals(aah.etm(adg.ezi(m), false), name, StringComparison.OrdinalIgnoreCase));

            if (exactMatch != null)
                return exactMatch;

            // Otherwise the first item whose CodeName or display name contains the text is
            // returned, in inventory order.
            return items.FirstOrDefault(m =>
            {
                if (adg.ezi(m).CodeName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;

                var realName = aah.etm(adg.ezi(m), false);
                var index = realName == null ? -1 : realName.IndexOf(name, StringComparison.OrdinalIgnoreCase);
                return index >= 0;
            });
        }
    }
}
