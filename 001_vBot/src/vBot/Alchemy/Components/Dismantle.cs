using vBot.Alchemy.Statistics;
using vBot.Core;
using vBot.Core.Components;
using vBot.Core.Objects;

namespace vBot.Alchemy;

/// <summary>
/// The dismantle page (Main.Designer.cs): its settings, the list of slots to dismantle and the
/// run, which sends a dismantle request for each listed slot that still holds an item, one at a
/// time, until none are left. (AlchemyAutomation, an older copy of this page's run, is kept out
/// of the build.)
/// </summary>
internal static class Ex
{
    private static readonly List<byte> slots = new();
    private static DateTime startedUtc;

    public static bool AutoSell { get => PlayerConfig.Get("Alchemy.Dismantle.Enabled", false); set => PlayerConfig.Set("Alchemy.Dismantle.Enabled", value); }
    public static bool UseAgility { get => PlayerConfig.Get("Alchemy.Dismantle.UseAgility", false); set => PlayerConfig.Set("Alchemy.Dismantle.UseAgility", value); }
    public static bool AutoMode { get => PlayerConfig.Get("Alchemy.Dismantle.Auto", false); set => PlayerConfig.Set("Alchemy.Dismantle.Auto", value); }
    public static bool AutoRepeat { get => PlayerConfig.Get("Alchemy.Dismantle.Repeat", false); set => PlayerConfig.Set("Alchemy.Dismantle.Repeat", value); }
    public static int MaximumValue { get => PlayerConfig.Get("Alchemy.Dismantle.MaximumValue", 1); set => PlayerConfig.Set("Alchemy.Dismantle.MaximumValue", value); }
    public static int Amount { get => PlayerConfig.Get("Alchemy.Dismantle.Amount", 1); set => PlayerConfig.Set("Alchemy.Dismantle.Amount", value); }

    public static bool IsRunning { get; private set; }

    /// <summary>Requests sent in this run.</summary>
    public static int TotalBottles { get; private set; }

    public static int BottlesPerHour => IsRunning && DateTime.UtcNow > startedUtc ? (int)(TotalBottles / Math.Max((DateTime.UtcNow - startedUtc).TotalHours, 1.0 / 60)) : 0;

    public static void SaveSettings() => PlayerConfig.Save();

    public static void AddDismantleItem(IEnumerable<byte> items)
    {
        lock (slots)
            slots.AddRange(items.Where(s => !slots.Contains(s)));
    }

    public static void RemoveDismantleItem(byte slot)
    {
        lock (slots)
            slots.Remove(slot);
    }

    public static List<byte> GetDismantleItems()
    {
        lock (slots)
            return slots.ToList();
    }

    /// <summary>The listed slots that still hold an item.</summary>
    public static int CalculateDismantleBottles() => GetDismantleItems().Count(s => Game.Player?.Inventory.GetItemBySlot(s) != null);

    public static void StartDismantle()
    {
        if (IsRunning)
            return;
        IsRunning = true;
        TotalBottles = 0;
        startedUtc = DateTime.UtcNow;
        Task.Run(RunAsync);
    }

    public static void Stop() => IsRunning = false;

    private static async Task RunAsync()
    {
        while (IsRunning)
        {
            // Listed slots whose item is gone are done.
            foreach (var gone in GetDismantleItems().Where(s => Game.Player?.Inventory.GetItemBySlot(s) == null))
                RemoveDismantleItem(gone);
            var left = GetDismantleItems();
            if (left.Count == 0 || !AlchemyManager.TryDismantle(left[0]))
                break;
            TotalBottles++;
            AlchemyStatistics.Instance.IncrementAttemptCount();
            // The session closes on the server's answer or on its timeout.
            await Task.Delay(50);
            while (IsRunning && AlchemyManager.IsFusing)
                await Task.Delay(50);
            if (Game.Player?.Inventory.GetItemBySlot(left[0]) != null)
                await Task.Delay(QueueProcessor.StepDelay);
        }

        IsRunning = false;
        ChatLogger.Log("Dismantle finished.");
    }
}
