/*
 * Sums rises in the DamageTaken reading into a running total. The first positive reading becomes
 * the baseline and reports 0. Each later call adds any rise since the previous reading, then makes
 * the current reading the new baseline.
 */
using vBot.Core.Services;

namespace vBot.Statistics.Stats.Calculators.Static;

internal class RunningTotalCalculator : IStatistic
{
    public string Name => "total_damage_taken";
    public string Label => LocalizationService.Translate("Damage Taken");
    public StatisticsGroup Group => StatisticsGroup.Live;
    public string ValueFormat => "N0";
    public UpdateMode UpdateType => UpdateMode.Static;

    long _baseTaken = 0;
    long _totalTaken = 0;
    bool _hasBase = false;

    public object GetValue()
    {
        if (!EnvironmentGuard.IsOnline())
            return _totalTaken;

        if (!_hasBase && player.Me.DamageTaken() > 0)
        {
            _hasBase = true;
            _baseTaken = player.Me.DamageTaken();
            _totalTaken = 0;
            return 0;
        }

        long currentTaken = player.Me.DamageTaken();
        // A fall is not subtracted, but it still moves the baseline. For example, readings of 100,
        // 150, 20 and 70 give a total of 100.
        if (currentTaken > _baseTaken)
        {
            _totalTaken += currentTaken - _baseTaken;
        }

        _baseTaken = currentTaken;

        return _totalTaken;
    }

    public void Reset()
    {
        if (!EnvironmentGuard.IsOnline())
            return;

        _baseTaken = player.Me.DamageTaken();
        _totalTaken = 0;
    }

    public void Initialize()
    {
        _totalTaken = 0;
        _baseTaken = 0;
        _hasBase = false;
    }
}
