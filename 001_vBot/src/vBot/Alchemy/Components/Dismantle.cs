using vBot.Alchemy.Components;
using vBot.Core;

namespace vBot.Alchemy;

/// <summary>
/// The dismantle page's name (Main.Designer.cs) for the dismantle run, AlchemyAutomation: each
/// member forwards to it. Its checkboxes and boxes in the page's order: on, refresh on inventory
/// changes, only the listed slots, the level limit and its level, the delay between steps.
/// </summary>
internal static class Ex
{
    private static DateTime startedUtc;

    public static bool AutoSell { get => AlchemyAutomation.AutoAlchemy; set => AlchemyAutomation.AutoAlchemy = value; }
    public static bool UseAgility { get => AlchemyAutomation.AutoDismantle; set => AlchemyAutomation.AutoDismantle = value; }
    public static bool AutoMode { get => AlchemyAutomation.StopOnLevel; set => AlchemyAutomation.StopOnLevel = value; }
    public static bool AutoRepeat { get => AlchemyAutomation.ConfirmUse; set => AlchemyAutomation.ConfirmUse = value; }
    public static int MaximumValue { get => AlchemyAutomation.MinLevel; set => AlchemyAutomation.MinLevel = value; }
    public static int Amount { get => AlchemyAutomation.DelayMs; set => AlchemyAutomation.DelayMs = value; }

    public static bool IsRunning => AlchemyAutomation.IsActive;

    /// <summary>Items the run dismantled (the run counts its answers).</summary>
    public static int TotalBottles => zk.fnd();

    public static int BottlesPerHour => IsRunning && DateTime.UtcNow > startedUtc ? (int)(TotalBottles / Math.Max((DateTime.UtcNow - startedUtc).TotalHours, 1.0 / 60)) : 0;

    public static void SaveSettings() => PlayerConfig.Save();

    public static void AddDismantleItem(IEnumerable<byte> items) => AlchemyAutomation.CacheItemsByCodes(items);

    public static void RemoveDismantleItem(byte slot) => AlchemyAutomation.RemoveItemsByCode(slot);

    public static List<byte> GetDismantleItems() => AlchemyAutomation.GetCachedCodes();

    public static int CalculateDismantleBottles() => AlchemyAutomation.CountAlchemyItems();

    public static void StartDismantle()
    {
        startedUtc = DateTime.UtcNow;
        AlchemyAutomation.RunAlchemyCheck();
    }

    public static void Stop() => AlchemyAutomation.StopAutomation();
}
