/*
 * Script command that looks up an item in the player's inventory by a name built from all of its
 * arguments, then uses it. The search runs in up to three passes, each only if the previous one
 * found nothing. The first pass wants an exact code name ignoring case, the second a code name
 * containing the text, the third a formatted display name containing it. The result of the use
 * call is logged and returned.
 */
using vBot.Core.Objects;

namespace vBot.Core.Components.Scripting.Commands
{
    class InventoryItemCommand : IScriptCommand
    {
        public string Name => "pick";
        public string Description => "Attempts to pick UB from your opponent";
        public bool IsBusy { get; private set; }
        public Dictionary<string, string> Arguments => new()
        {
            { "itemName", "name of special item you are trying to pick" }
        };

        public bool Execute(string[] arguments = null)
        {
            InventoryItem special = null;

            try
            {
                IsBusy = true;

                // IsBusy is set before validation, so even the missing-name path goes through the
                // finally that clears it.
                if (arguments is null || arguments.Length == 0 || StringChecks.IsBlank(arguments[0]))
                {
                    Logger3.Error("Specify item name!");

                    return false;
                }

                // All arguments are joined with a separator from the string table, so a name split
                // into several script arguments becomes one search string before normalization.
                var itemName = NameNormalizer.Normalize(string.Join(StringTable.Get(115459), arguments));

                Logger.Log(LogCategory.Script, StringTable.Get(115457) + itemName);

                special = ItemSearch.Find(InventoryManager.Get(PlayerAccess.Get()),
                    i => InventoryItemGetter.Get(i) != null
                         && string.Equals(InventoryItemGetter.Get(i).CodeName, itemName, StringComparison.OrdinalIgnoreCase));

                if (special is null)
                {
                    // A short search text can match several code names here; whichever item
                    // ItemSearch.Find returns is used.
                    special = ItemSearch.Find(InventoryManager.Get(PlayerAccess.Get()),
                        i => InventoryItemGetter.Get(i) != null
                             && (InventoryItemGetter.Get(i).CodeName?.IndexOf(itemName, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
                }

                if (special is null)
                {
                    // The last pass compares against the display name from ItemNameFormatter, and
                    // the IsNullOrEmpty check skips items that have none.
                    special = ItemSearch.Find(InventoryManager.Get(PlayerAccess.Get()),
                        i => InventoryItemGetter.Get(i) != null
                             && !string.IsNullOrEmpty(ItemNameFormatter.Format(InventoryItemGetter.Get(i), false))
                             && (ItemNameFormatter.Format(InventoryItemGetter.Get(i), false)?.IndexOf(itemName, StringComparison.OrdinalIgnoreCase) ?? -1) >= 0);
                }

                if (special is null)
                {
                    Logger3.Error(StringTable.Get(115557) + itemName + StringTable.Get(115573));

                    return false;
                }

                Logger.Log(LogCategory.Script, $"{StringTable.Get(115531)}{InventoryItemGetter.Get(special).CodeName}{StringTable.Get(115621)}{ItemSlotReader.Get(special)}{StringTable.Get(115629)}");

                var used = ItemUsage.Use(special, ConstantCodec.GetInt(92));

                if (used)
                {
                    Logger.Log(LogCategory.Script, StringTable.Get(115627) + InventoryItemGetter.Get(special).CodeName);

                    // A successful use sleeps before the command reports success, while a failed
                    // use returns at once.
                    Throttle.Sleep(ConstantCodec.GetInt(142));
                }
                else
                {
                    Logger3.Error(StringTable.Get(115593) + InventoryItemGetter.Get(special).CodeName);
                }

                return used;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void Stop() => IsBusy = false;
    }
}
