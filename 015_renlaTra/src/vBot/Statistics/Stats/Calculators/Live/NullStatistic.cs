/*
 * Reports the loot risk percentage from Context on every update; it keeps no state, so Reset and
 * Initialize have nothing to do.
 */
using vBot.Core.API;
using vBot.Statistics.Stats.Data;

namespace vBot.Statistics.Stats.Calculators.Live;

internal class NullStatistic : IStatistic
{
    public string Name => "LOOTPERCENTAGE";
    public string Label => "Loot %";
    public StatisticsGroup Group => StatisticsGroup.LOOT;
    public string ValueFormat => "Loot risk = {0}#";
    public UpdateMode UpdateType => UpdateMode.UPDATE_PER_SECOND;

    public object GetValue()
    {
        return Context.GetLootRiskPercentage();
    }

    public void Reset() { }

    public void Initialize() { }
}
