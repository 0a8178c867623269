/*
 * Counts item events. Each ItemLooted and each ItemReceived notification adds one to a running
 * total, whatever the item is.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class InventoryItemCounter : IStatistic
{
    public string Name => "live_looted_per_hour";
    public string Label => LocalizationService.Translate("Looted/h");
    public StatisticsGroup Group => StatisticsGroup.Hunting;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    private int _lootedTotal;

    public object GetValue()
    {
        // There is no online check, so the count is kept and shown while offline. Only Reset
        // clears it.
        return _lootedTotal;
    }

    public void Reset()
    {
        _lootedTotal = 0;
    }

    public void Initialize()
    {
        EventBus.AddEventHandler<Core.Objects.InventoryItem>("ItemLooted", OnLootStatsReceived);
        EventBus.AddEventHandler<Core.Objects.InventoryItem>("ItemReceived", OnLootStatsReceived);
    }

    private void OnLootStatsReceived(Core.Objects.InventoryItem item)
    {
        _lootedTotal += 1;
    }
}
