/*
 * Estimates gold per hour. Initialize allocates a 60-slot ring buffer and subscribes to
 * "OnNewGold", whose amounts add up in _totalLoot. Each GetValue call records the increase since
 * its previous call in the next slot and returns the slot average times 3600.
 */
using System.Linq;
using vBot.Core.EventSystem;
using vBot.Statistics.Stats.Data;

namespace vBot.Statistics.Stats.Calculators.Live;

internal class RollingIntAverage : IStatistic
{
    private int _currentIndex = -1;

    private long _totalLoot;
    private long _lastTotalLoot;
    private long[] _lootValues;
    public string Name => "GOLDPERHOUR";
    public string Label => "Gold/hour".Translate();
    public StatisticsGroup Group => StatisticsGroup.LOOT;
    public string ValueFormat => "Gold/hour = {0}";
    public UpdateMode UpdateType => UpdateMode.UPDATE_PER_SECOND;

    public object GetValue()
    {
        // While logged out no slot advances, so gold that arrives in the meantime is counted in
        // the first slot after login.
        if (!Engine.IsLoggedIn) return 0;

        if (++_currentIndex >= _lootValues.Length) _currentIndex = 0;
        _lootValues[_currentIndex] = _totalLoot - _lastTotalLoot;
        _lastTotalLoot = _totalLoot;

        return _lootValues.Sum() / (double)_lootValues.Length * 3600;
    }

    public void Reset()
    {
        _lastTotalLoot = 0;
        _lootValues = new long[60];
        _totalLoot = 0;
    }

    public void Initialize()
    {
        _lootValues = new long[60];
        LiveEventHandler.Subscribe<long>("OnNewGold", UpdateLoot);
    }

    private void UpdateLoot(long amount)
    {
        _totalLoot += amount;
    }
}
