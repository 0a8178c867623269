using vBot.Alchemy.Components;
using vBot.Core;
using vBot.Core.Client.ReferenceObjects;

// The manufacture page's helpers under other names: each forwards to what it stands for in one
// line, or has the plainest body its callers need.

namespace vBot.Alchemy
{
    internal static class GameState
    {
        internal static bool IsReady() => Game.Ready;
    }

    /// <summary>The player is busy while inventory moves are on their way.</summary>
    internal static class PlayerState
    {
        internal static bool IsBusy() => Game.Player?.Inventory.IsBusy ?? false;
    }

    /// <summary>The wait between manufacture requests: the page's loop delay.</summary>
    internal static class AlchemyTiming
    {
        internal static int NextDelay() => Bundle.Utils.AlchemyManager.SearchLoopDelay;
    }

    internal static class AlchemyPackets
    {
        internal static bool SendManufactureRequest(byte[] slots) => vBot.Core.Components.AlchemyManager.TryManufacture(slots);
    }

    internal sealed class Const
    {
        internal static readonly Const Instance = new();

        internal RefObjItem GetItemById(string codeName) => Game.ReferenceManager?.GetRefItem(codeName);
    }

    internal static class ManufactureNames
    {
        extension(AlchemyType)
        {
            internal static AlchemyType ManufactureProduction => AlchemyType.Manufacture;
        }

        extension(Log)
        {
            internal static void WriteLine(LogCategory category, string text) => Log.Notify(category, text);
        }

        extension(LogCategory)
        {
            /// <summary>The manufacture run's lines go to the Alchemy category.</summary>
            internal static LogCategory Generic => LogCategory.Alchemy;
        }

        internal static bool IsManufactureRecipe(this RefObjItem item) => ManufactureRecipe.FromItem(item) != null;

        internal static ManufactureRecipe GetManufactureRecipe(this RefObjItem item) => ManufactureRecipe.FromItem(item);

        internal static bool IsTradeGood(this RefObjItem item) => item.IsTrading;

        internal static string SafeName(this RefObjItem item, bool rarity) => item.GetName(rarity);

        /// <summary>How many of the item (by code name or name) the inventory holds.</summary>
        internal static int GetProductAmount(this string name) =>
            Game.Player?.Inventory.GetItems(i => i.Record?.CodeName == name || i.Record?.GetName(false) == name).Sum(i => i.Amount) ?? 0;
    }
}

namespace vBot.Alchemy.Bundle.Utils
{
    /// <summary>The manufacture page's names for AlchemyManufacturer, which runs the queue.</summary>
    internal static class AlchemyManager
    {
        internal static event Action StatusChanged { add => AlchemyManufacturer.StateChanged += value; remove => AlchemyManufacturer.StateChanged -= value; }

        internal static event Action QueueChanged { add => AlchemyManufacturer.QueueChanged += value; remove => AlchemyManufacturer.QueueChanged -= value; }

        /// <summary>The page's switch: off pauses manufacturing.</summary>
        internal static bool SellAll { get => AlchemyManufacturer.AutoManufacture; set => AlchemyManufacturer.AutoManufacture = value; }

        internal static int SearchLoopDelay { get => PlayerConfig.Get("alchemy.manufacture.LoopDelay", 500); set => PlayerConfig.Set("alchemy.manufacture.LoopDelay", value); }

        internal static List<ManufactureQueueEntry> Queue => AlchemyManufacturer.GetQueueSnapshot();

        internal static bool IsManufacturing => AlchemyManufacturer.IsBusy;

        internal static int ManufacturedTotal => AlchemyManufacturer.ProcessedCount;

        internal static int LoadedTotal => AlchemyManufacturer.PendingCount;

        internal static ManufactureQueueEntry CurrentEntry => AlchemyManufacturer.CurrentEntry;

        internal static void AddToQueue(ManufactureQueueEntry entry) => AlchemyManufacturer.AddEntry(entry);

        internal static void RemoveFromQueueAt(int index) => AlchemyManufacturer.RemoveAt(index);

        internal static void ClearQueue() => AlchemyManufacturer.ClearQueue();

        internal static void Start() => AlchemyManufacturer.StartProcessing();

        internal static void PauseManufacture() => AlchemyManufacturer.StopProcessing();
    }
}
